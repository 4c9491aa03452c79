/*
 * Maps one enum value to a source-data value and serializes the pair as two XML elements. The enum
 * value is fixed by the constructor or by ReadXml. Only the source value can be edited through its
 * property.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.Loader;

public class EnumValueMappingViewModel : MvvmViewModelBase, IXmlSerializable
{
    private string _sourceDataValue;

    public EnumValueMappingViewModel(string enumValue)
    {
        EnumValue = enumValue;
    }

    /// <summary>
    /// The XML serializer needs a public parameterless constructor to create instances before it
    /// calls ReadXml.
    /// </summary>
    public EnumValueMappingViewModel()
    {
    }

    public string EnumValue { get; private set; }

    public string SourceDataValue
    {
        get { return _sourceDataValue; }
        set { SetProperty(ref _sourceDataValue, value); }
    }

    public XmlSchema GetSchema()
    {
        return null; // ISerialize Xml instructions: This method is reserved and should not be used.
    }

    public void ReadXml(XmlReader reader)
    {
        // The elements are read in the same order WriteXml writes them, EnumValue first, because
        // ReadElementString expects that order.
        reader.MoveToContent();
        EnumValue = reader.ReadElementString("EnumValue");
        // This assigns the field directly, bypassing SetProperty while the object is being read.
        _sourceDataValue = reader.ReadElementString("SourceDataValue");
    }

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteElementString("EnumValue", EnumValue);
        writer.WriteElementString("SourceDataValue", _sourceDataValue);
    }
}
