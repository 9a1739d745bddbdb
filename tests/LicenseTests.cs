using CyleNor;
using Xunit;

public class LicenseTests
{
	[Fact]
	public void TheLicenceServerRefusesAndTheRightsFollow()
	{
		License license = new License();
		// As CFFDriverMain.CheckLicense attaches its main licence.
		Assert.Equal(License.enumLicenseStatus.ID_LIC_INVALID, license.AttachClient("ZENBEFEN|10", "Devices=1&", "FF CommDTM (FDT1.2)"));
		Assert.False(license.IsLicensed);
		Assert.False(license.SaveAllowed);
		Assert.False(license.PrintAllowed);
		Assert.False(license.TestLicense);
		Assert.True(license.DefaultLicense);
		license.DetachClient();
		Assert.False(license.IsLicensed);
	}
}
