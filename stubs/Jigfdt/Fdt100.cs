// Stand-in for the FDT 1.2 interop assembly (the FDT frame's contract, FDT100 type library).
// Only the members this product implements or calls are declared.
using System.Collections;

namespace Jigfdt.Fdt100
{
	public interface IDtm
	{
		bool Environment(string systemTag, IFdtContainer container);
		bool InitNew(string deviceType);
		bool Config(string userInfo);
		bool SetCommunication(IFdtCommunication communication);
		bool PrepareToRelease();
		bool PrepareToReleaseCommunication();
		bool ReleaseCommunication();
		bool PrepareToDelete();
		bool SetLanguage(int languageId);
		string GetFunctions(string operationState);
		bool InvokeFunctionRequest(string invokeId, string functionCall);
		bool PrivateDialogEnabled(bool enabled);
	}

	public interface IDtmParameter
	{
		string GetParameters(string parameterPath);
		bool SetParameters(string parameterPath, string xmlDocument);
	}

	public interface IDtmInformation
	{
		string GetInformation();
	}

	public interface IDtmActiveXInformation
	{
		string GetActiveXGuid(string functionCall);
		string GetActiveXProgId(string functionCall);
	}

	public interface IDtmDocumentation
	{
		string GetDocumentation(string functionCall);
	}

	public interface IDtmChannel
	{
		IFdtChannelCollection GetChannels();
	}

	public interface IDtmOnlineParameter
	{
		bool UploadRequest(string invokeId, string parameterPath);
		bool DownloadRequest(string invokeId, string parameterPath);
		bool CancelAction(string invokeId);
	}

	public interface IDtmEvents
	{
		void OnApplicationClosed(string invokeId);
		void OnFunctionChanged(string systemTag);
		void OnParameterChanged(string systemTag, string parameter);
		void OnInvokedFunctionFinished(string invokeId, bool success);
		void OnOnlineStateChanged(string systemTag, bool onlineState);
		void OnPreparedToRelease(string systemTag);
		void OnScanResponse(string invokeId, string response);
		void OnErrorMessage(string systemTag, string errorMessage);
		void OnUploadFinished(string invokeId, bool success);
		void OnDownloadFinished(string invokeId, bool success);
		void OnPreparedToReleaseCommunication(string systemTag);
		void OnProgress(string systemTag, string title, short percent, bool show);
	}

	public interface IDtmScanEvents
	{
		void OnScanResponse(string invokeId, string response);
	}

	public interface IFdtEvents
	{
		void OnChildParameterChanged(string systemTag);
		void OnParameterChanged(string systemTag, string parameter);
		void OnLockDataSet(string systemTag, string userName);
		bool OnUnlockDataSet(string systemTag, string userName);
	}

	public interface IFdtContainer
	{
		string GetXmlSchemaPath();
		bool LockDataSet(string systemTag);
		bool UnlockDataSet(string systemTag);
		bool SaveRequest(string systemTag);
	}

	public interface IFdtDialog
	{
		string UserDialog(string invokeId, string userDialog);
	}

	public interface IFdtTopology
	{
		string CreateChild(string deviceType, string channelPath);
		bool DeleteChild(string systemTag, string channelPath);
		bool MoveChild(string systemTag, string channelPath);
		string GetParentNodes(string systemTag);
		string GetChildNodes(string systemTag, string channelPath);
		IDtm GetDtmForSystemTag(string systemTag);
		bool ReleaseDtmForSystemTag(string systemTag);
		string GetDtmInfoList();
	}

	public interface IFdtActiveX
	{
		bool OpenActiveXControlRequest(string systemTag, string functionCall);
		bool CloseActiveXControlRequest(string invokeId);
	}

	public interface IFdtChannel
	{
		string GetChannelPath();
		string GetChannelParameters(string parameterPath, string protocolId);
		bool SetChannelParameters(string parameterPath, string protocolId, string xmlDocument);
	}

	public interface IFdtChannelCollection : IEnumerable
	{
		IFdtChannel Item(object index);
		int Count { get; }
	}

	public interface IFdtChannelSubTopology
	{
		bool ScanRequest(string invokeId);
		bool ValidateAddChild(string childSystemTag);
		bool ValidateRemoveChild(string childSystemTag);
		void OnAddChild(string childSystemTag);
		void OnRemoveChild(string childSystemTag);
	}

	public interface IFdtChannelActiveXInformation
	{
		string GetChannelFunctions(string operationState);
		string GetChannelActiveXGuid(string functionCall);
		string GetChannelActiveXProgId(string functionCall);
	}

	public interface IFdtFunctionBlockData
	{
		string GetFBInstanceData(string systemTag);
		bool SelectFBInstance(string systemTag);
	}

	public interface IFdtCommunication
	{
		void Abort(string communicationReference);
		bool ConnectRequest(IFdtCommunicationEvents callBack, string invokeId, string protocolId, string fieldbusFrame);
		bool DisconnectRequest(string invokeId, string fieldbusFrame);
		bool TransactionRequest(string invokeId, string fieldbusFrame);
		string GetSupportedProtocols();
		bool SequenceBegin(string fieldbusFrame);
		bool SequenceStart(string fieldbusFrame);
		bool SequenceEnd(string fieldbusFrame);
	}

	public interface IFdtCommunicationEvents
	{
		void OnConnectResponse(string invokeId, string response);
		void OnDisconnectResponse(string invokeId, string response);
		void OnTransactionResponse(string invokeId, string response);
		void OnAbort(string communicationReference);
	}
}
