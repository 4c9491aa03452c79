/*
 * Maps one CSV column onto a PlayerMappedProperty. For the three enum-backed properties it also
 * keeps one row per enum name, pairing it with a source data value. Choosing a property rebuilds
 * those rows, and the ValueMapping text summarizes how many rows are filled in.
 * TryGetEnumValueFromValueMapping looks up a source value among the rows. ReadXml and WriteXml
 * save and restore the column, the property and the rows, and ReadXml depends on setting the
 * property before it reads the rows.
 */
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ContentManager.Loader;
public class PropertyMappingViewModel : MvvmViewModelBase, IXmlSerializable
{
    public PropertyMappingViewModel(string csvColumnName)
    {
        _csvColumnName = csvColumnName;
    }

    public PropertyMappingViewModel()
    {

    }

    private string _csvColumnName;
    public string CsvColumnName
    {
        get
        {
            return _csvColumnName;
        }
        set
        {
            _csvColumnName = value;
        }
    }

    private PlayerMappedProperty _mappedProperty;
    public PlayerMappedProperty SelectedProperty
    {
        get
        {
            return _mappedProperty;
        }
        set
        {
            // Skipping an unchanged value keeps HandleEnumType from clearing rows the user has
            // already filled in.
            if (value != _mappedProperty)
            {
                _mappedProperty = value;
                HandleEnumType();
                OnPropertyChanged("SelectedProperty");
                // ValueMapping is computed on each read, so it must be re-announced whenever the
                // rows are replaced.
                OnPropertyChanged("ValueMapping");
            }
        }
    }

    public IEnumerable<PlayerMappedProperty> AvailableProperties
    {
        get
        {
            // Builds a new list on each read, holding every member including None, in declaration
            // order.
            return Enum.GetValues(typeof(PlayerMappedProperty)).Cast<PlayerMappedProperty>().ToList();
        }
    }

    public string ValueMapping
    {
        get
        {
            // Only rows with a non-blank source value count. For example, one filled row gives "1
            // mapping", three give "3 mappings", and none gives an empty string.
            int mappingCount = _valueMappingCollection.Count(x => !string.IsNullOrWhiteSpace(x.SourceDataValue));
            string detail = mappingCount == 1 ? "mapping" : "mappings";
            return mappingCount > 0 ? $"{mappingCount} {detail}" : string.Empty;
        }
    }

    private ObservableCollection<EnumValueMappingViewModel> _valueMappingCollection = new ObservableCollection<EnumValueMappingViewModel>();
    public ObservableCollection<EnumValueMappingViewModel> ValueMappingCollection
    {
        get
        {
            return _valueMappingCollection;
        }
    }

    public bool IsEnumProperty
    {
        get
        {
            // These three cases must match the switch in HandleEnumType. A property listed here
            // but missing there would get no rows.
            return SelectedProperty == PlayerMappedProperty.ContentScalingBehavior
                || SelectedProperty == PlayerMappedProperty.DeploymentType
                || SelectedProperty == PlayerMappedProperty.DisplayType;
        }
    }

    /// <summary>
    /// Returns the enum name from the first row whose source value matches. If no row matches, it
    /// returns false and result is an empty string.
    /// </summary>
    public bool TryGetEnumValueFromValueMapping(string sourceDataString, out string result)
    {
        bool found = false;
        result = string.Empty;

        if (_valueMappingCollection.Any())
        {
            EnumValueMappingViewModel mappigViewModel = _valueMappingCollection.FirstOrDefault(x => EqualsHelpers.ObjectEquals(x.SourceDataValue, sourceDataString));
            if (mappigViewModel != null)
            {
                result = mappigViewModel.EnumValue;
                found = true;
            }
        }

        return found;
    }

    public void MappingViewClosed()
    {
        // Edits made inside the rows do not notify this class, so the dialog calls this to refresh
        // the summary.
        OnPropertyChanged("ValueMapping");
    }

    private void HandleEnumType()
    {
        // Clearing first means a non-enum property ends with no rows, and any earlier source
        // values are discarded.
        _valueMappingCollection.Clear();

        if (IsEnumProperty)
        {
            string[]? enumNames = null;
            switch (SelectedProperty)
            {
                case PlayerMappedProperty.ContentScalingBehavior:
                    enumNames = Enum.GetNames(typeof(ScalingBehavior));
                    break;
                case PlayerMappedProperty.DeploymentType:
                    enumNames = Enum.GetNames(typeof(MachineDeploymentType));
                    break;
                case PlayerMappedProperty.DisplayType:
                    enumNames = Enum.GetNames(typeof(MachineDisplayType));
                    break;
            }

            if (enumNames != null)
            {
                foreach (string enumName in enumNames)
                {
                    // Each row starts with only its enum name, ready for the user to enter the
                    // matching source data value.
                    _valueMappingCollection.Add(new EnumValueMappingViewModel(enumName));
                }
            }
        }
    }

    #region IXmlSerializable Members

    /// <summary>
    /// The XmlSchema is used only during automatic Xml Serialization and it has been set 
    /// to null, meaning that we rely on implementing IXmlSerializable manually. 
    /// </summary>
    public XmlSchema GetSchema()
    {
        return null;
    }

    public void ReadXml(XmlReader reader)
    {
        reader.MoveToContent();

        // Setting the property first rebuilds the rows from the enum names; any saved rows read
        // below then replace them.
        SelectedProperty = (PlayerMappedProperty)Enum.Parse(typeof(PlayerMappedProperty), reader.ReadElementString("SelectedProperty"));
        // Element order must match WriteXml: SelectedProperty, then CsvColumnName, then
        // EnumPropertyMappings.
        CsvColumnName = reader.ReadElementString("CsvColumnName");

        reader.ReadStartElement("EnumPropertyMappings");
        // Saved rows are read only when the first child is an EnumMapping. Otherwise the rows
        // built from the enum names stay in place.
        if (reader.Name.Equals("EnumMapping"))
        {
            _valueMappingCollection.Clear();
            // The loop stops at the closing EnumPropertyMappings tag, after the last row.
            while (!(reader.NodeType == XmlNodeType.EndElement))
            {
                reader.ReadStartElement(); // EnumMapping
                EnumValueMappingViewModel mappingViewModel = new EnumValueMappingViewModel();
                mappingViewModel.ReadXml(reader);
                _valueMappingCollection.Add(mappingViewModel);
                reader.ReadEndElement(); // end of EnumMapping element.
                // Skips whitespace so the loop test sees either the next EnumMapping or the
                // closing tag.
                reader.MoveToContent();
            }

            //consume the EnumPropertyMappings element.
            reader.ReadEndElement();
        }
    }

    public void WriteXml(XmlWriter writer)
    {
        // Writes the numeric value, for example "6" for DeploymentType, which Enum.Parse in
        // ReadXml accepts. Renumbering the enum members would change the meaning of saved files.
        writer.WriteElementString("SelectedProperty", ((int)SelectedProperty).ToString());
        writer.WriteElementString("CsvColumnName", CsvColumnName);
        writer.WriteStartElement("EnumPropertyMappings");
        // Writes every row, including rows with an empty source value, so ReadXml restores the
        // full row list.
        foreach (EnumValueMappingViewModel enumMapping in _valueMappingCollection)
        {
            writer.WriteStartElement("EnumMapping");
            enumMapping.WriteXml(writer);
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    #endregion
}
