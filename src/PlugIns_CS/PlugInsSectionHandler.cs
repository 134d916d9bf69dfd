namespace PlugIns_CS
{
    // Reads the TypicalWinFormsApp/PlugIns section into a DataSet: one table per
    // element name (MenuTools), one row per element, one column per attribute.
    public class PlugInsSectionHandler : System.Configuration.IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, System.Xml.XmlNode section)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            // ReadXml infers the schema from the section, so a new attribute simply becomes a new
            // column.
            ds.ReadXml(new System.Xml.XmlNodeReader(section));
            return ds;
        }
    }
}
