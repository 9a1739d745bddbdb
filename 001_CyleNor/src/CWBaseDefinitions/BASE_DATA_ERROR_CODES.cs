namespace CWBaseDefinitions
{
	/// <summary>
	/// Error codes a driver sets on a job it cannot start. 0 means success, and the fieldbus
	/// status codes are 0 or negative, so these are positive.
	/// </summary>
	public static class BASE_DATA_ERROR_CODES
	{
		public const int COMM_INTERFACE_DOES_NOT_EXIST = 1;
		public const int PROTOCOL_GENERATOR_NOT_FOUND = 2;
		public const int PROTOCOL_FILTER_NOT_FOUND = 3;
		public const int UNKNOWN_COMMUNICATION_PROTOCOL = 4;
	}
}
