/*
 * Checks how XmlSeeker binds prefixes in XPath queries: x stands for the document's default
 * namespace, or for no namespace when there is none, and prefixes declared in the document
 * resolve.
 */
using CyleNor;
using Xunit;

public class XmlSeekerTests
{
	[Fact]
	public void XIsTheDefaultNamespaceAndDeclaredPrefixesResolve()
	{
		XmlSeeker seeker = new XmlSeeker("<FDT xmlns=\"x-schema:DTMFunctionCallSchema.xml\" xmlns:func=\"x-schema:DTMFunctionsSchema.xml\">"
			+ "<FDTFunctionCall func:functionId=\"31\"/></FDT>");

		Assert.Equal("31", seeker.SelectSingleNode("//x:FDT/x:FDTFunctionCall/@func:functionId").Value);
		// Unprefixed names mean no namespace, so they miss elements in the default one.
		Assert.Null(seeker.SelectSingleNode("//FDT"));
	}

	[Fact]
	public void WithoutDefaultNamespaceXMatchesUnqualifiedElements()
	{
		XmlSeeker seeker = new XmlSeeker("<gbd:gbDebug xmlns:gbd=\"urn:debug\"><Module><StackTrace value=\"2\"/></Module><Item/><Item/></gbd:gbDebug>");

		Assert.Equal("2", seeker.SelectSingleNode("//gbd:gbDebug//StackTrace/@value").Value);
		Assert.Equal(2, seeker.SelectNodes("/gbd:gbDebug/x:Item").Count);
	}
}
