/*
 * Checks that XmlValidater, once given a folder holding FDTDataTypesSchema.xml, accepts a document
 * matching that schema and rejects one missing a required attribute or one that is not well
 * formed.
 */
using System.IO;
using CWBaseDefinitions;
using Xunit;

public class XmlValidaterTests
{
	const string Xsd = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"x-schema:FDTDataTypesSchema.xml\" elementFormDefault=\"qualified\">"
		+ "<xs:element name=\"Tag\"><xs:complexType><xs:attribute name=\"tag\" type=\"xs:string\" use=\"required\"/></xs:complexType></xs:element></xs:schema>";

	[Fact]
	public void ValidatesAgainstTheSchemaFoundInTheSchemaPath()
	{
		string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "FDTDataTypesSchema.xml"), Xsd);

		XmlValidater validater = new XmlValidater();
		Assert.True(validater.ValidateIncoming());
		Assert.False(validater.ValidateOutgoing());

		validater.Initialize(dir + "\\\\", dir);
		Assert.True(validater.Validate("<Tag xmlns=\"x-schema:FDTDataTypesSchema.xml\" tag=\"PT-101\"/>"));
		// The schema marks tag as required, so the element without it fails.
		Assert.False(validater.Validate("<Tag xmlns=\"x-schema:FDTDataTypesSchema.xml\"/>"));
		// Unclosed markup returns false rather than throwing.
		Assert.False(validater.Validate("<Tag"));
	}
}
