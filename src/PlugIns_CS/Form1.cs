/*
 * Builds the main window of a Windows Forms application with File and Tools menus. The constructor
 * lays out the menus, then appends plug-in entries to Tools from the "TypicalWinFormsApp/PlugIns"
 * configuration section. Each plug-in entry carries an assembly and class name, which its click
 * handler only displays. On load the window takes its last position and size from appSettings. On
 * closing it writes the current values back into the executable's .config file through
 * XmlDocument, so they take effect on the next start.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PlugIns_CS
{
    public class Form1 : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu appMenu;
        private System.Windows.Forms.MenuItem menuFile;
        private System.Windows.Forms.MenuItem menuToolsStandard;
        private System.Windows.Forms.MenuItem menuFileExit;
        private System.Windows.Forms.MenuItem menuTools;

        private void InitializeComponent()
        {
            this.appMenu = new System.Windows.Forms.MainMenu();
            this.menuFile = new System.Windows.Forms.MenuItem();
            this.menuFileExit = new System.Windows.Forms.MenuItem();
            this.menuTools = new System.Windows.Forms.MenuItem();
            this.menuToolsStandard = new System.Windows.Forms.MenuItem();

            this.appMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                this.menuFile, this.menuTools});

            this.menuFile.Index = 0;
            this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                this.menuFileExit});
            this.menuFile.Text = "&File";

            this.menuFileExit.Index = 0;
            this.menuFileExit.Text = "E&xit";
            this.menuFileExit.Click += new System.EventHandler(this.menuFileExit_Click);

            this.menuTools.Index = 1;
            this.menuTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                this.menuToolsStandard});
            this.menuTools.Text = "&Tools";

            this.menuToolsStandard.Index = 0;
            this.menuToolsStandard.Text = "&Standard tool";
            this.menuToolsStandard.Click += new System.EventHandler(this.menuToolsStandard_Click);

            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(464, 157);
            this.Menu = this.appMenu;
            this.Name = "Form1";
            this.Text = "A Typical Windows Forms Application";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
        }


        public Form1()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Must come after InitializeComponent, because it adds items to menuTools, which is
            // created there.
            SetupMenu();
        }


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }

        private void Form1_Load(object sender, System.EventArgs e)
        {
            ReadAndApplySettings();
        }

        private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The running assembly's path plus ".config", so App.exe maps to App.exe.config; Load
            // throws if that file does not exist.
            string pathStr = System.Reflection.Assembly.GetExecutingAssembly().Location + ".config";
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // A null resolver stops Load from fetching external DTDs or entities referenced by the
            // file.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(pathStr);

            string query = "configuration/appSettings";
            System.Xml.XmlElement settingsElem = (System.Xml.XmlElement) xmlDoc.SelectSingleNode(query);
            // Without an appSettings element nothing is written, and the position and size are not
            // kept.
            if (settingsElem == null)
                return;

            query = "configuration/appSettings/add[@key='LastLeftTopPosition']";
            System.Xml.XmlNodeList nodeList = xmlDoc.SelectNodes(query);
            System.Xml.XmlElement itemElem;
            // Only the first matching add element is updated; any duplicate entries keep their old
            // values.
            if (nodeList.Count > 0)
                itemElem = (System.Xml.XmlElement) nodeList[0];
            else
            {
                // Builds an add element with the key and an empty value attribute, so the value
                // attribute exists when it is assigned below.
                itemElem = xmlDoc.CreateElement("add");

                System.Xml.XmlAttribute attr = xmlDoc.CreateAttribute("key");
                attr.Value = "LastLeftTopPosition";
                itemElem.Attributes.SetNamedItem(attr);

                attr = xmlDoc.CreateAttribute("value");
                itemElem.Attributes.SetNamedItem(attr);

                settingsElem.AppendChild(itemElem);
            }
            // Stored as "left,top", for example "120,80", which is the form ReadAndApplySettings
            // splits on the comma.
            itemElem.Attributes["value"].Value = string.Format("{0},{1}", this.Left, this.Top);

            query = "configuration/appSettings/add[@key='LastSize']";
            nodeList = xmlDoc.SelectNodes(query);
            if (nodeList.Count > 0)
                itemElem = (System.Xml.XmlElement) nodeList[0];
            else
            {
                itemElem = xmlDoc.CreateElement("add");

                System.Xml.XmlAttribute attr = xmlDoc.CreateAttribute("key");
                attr.Value = "LastSize";
                itemElem.Attributes.SetNamedItem(attr);

                attr = xmlDoc.CreateAttribute("value");
                itemElem.Attributes.SetNamedItem(attr);

                settingsElem.AppendChild(itemElem);
            }
            // Stored as "width,height", for example "464,200", and read back the same way as the
            // position.
            itemElem.Attributes["value"].Value = string.Format("{0},{1}", this.Width, this.Height);

            xmlDoc.Save(pathStr);
        }

        private void SetupMenu()
        {
            string configSectionStr = "TypicalWinFormsApp/PlugIns";
            System.Data.DataSet plugInsDS = (System.Data.DataSet)
                System.Configuration.ConfigurationSettings.GetConfig(configSectionStr);
            if (plugInsDS != null)
                this.AddMenuToolsPlugIns(plugInsDS);
        }

        /// <summary>
        /// ConfigurationSettings.AppSettings reflects the config file as it was when the process
        /// loaded it, so values saved at closing apply only on the next launch. A missing key
        /// leaves the designer's location or size unchanged. A value without a comma throws
        /// IndexOutOfRangeException, and a non-numeric part throws FormatException.
        /// </summary>
        private void ReadAndApplySettings()
        {
            string lastLeftTopStr = System.Configuration.ConfigurationSettings.
                                        AppSettings["LastLeftTopPosition"];
            string lastSizeStr = System.Configuration.ConfigurationSettings.
                                        AppSettings["LastSize"];

            if (lastLeftTopStr != null)
            {
                string[] subStrs = lastLeftTopStr.Split(',');
                int left = System.Convert.ToInt32(subStrs[0]);
                int top = System.Convert.ToInt32(subStrs[1]);
                this.Location = new System.Drawing.Point(left, top);
            }
            if (lastSizeStr != null)
            {
                string[] subStrs = lastSizeStr.Split(',');
                int width = System.Convert.ToInt32(subStrs[0]);
                int height = System.Convert.ToInt32(subStrs[1]);
                this.Size = new System.Drawing.Size(width, height);
            }
        }


        private void menuFileExit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void menuToolsStandard_Click(object sender, System.EventArgs e)
        {
            MessageBox.Show("Tools|Standard tool", "Typical WinForms App");
        }

        /// <summary>
        /// Expects a "MenuTools" table with Text, Assembly and Class columns; a missing column
        /// makes the row lookup throw.
        /// </summary>
        private void AddMenuToolsPlugIns(System.Data.DataSet ds)
        {
            System.Data.DataTable dt = ds.Tables["MenuTools"];
            if ( dt == null )
                return;

            DynamicMenuItem dynamicMenuItem;

            // we insert a "-" (= separator) if at least one plugin-"menu item" exists
           if (dt.Rows.Count > 0)
               this.menuTools.MenuItems.Add("-");
            // Counted after the separator, so plug-ins follow in row order. With "Standard tool"
            // and "-" already present, i is 2 and the first plug-in lands at index 2.
            int i = this.menuTools.MenuItems.Count;
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                dynamicMenuItem = new DynamicMenuItem(dr["Text"].ToString(),
                    new System.EventHandler(this.StdOnClickHandler));
                dynamicMenuItem.AssemblyName = dr["Assembly"].ToString();
                dynamicMenuItem.ClassName = dr["Class"].ToString();
                this.menuTools.MenuItems.Add(i, dynamicMenuItem);
                i++;
            }
        }

        private void StdOnClickHandler(object sender, System.EventArgs e)
        {
            // The cast holds because AddMenuToolsPlugIns attaches this handler only to
            // DynamicMenuItem instances.
            DynamicMenuItem dynamicMenuItem = (DynamicMenuItem) sender;
            string str = "Execute a method on class [{0}] from assembly [{1}]";
            str = string.Format(str, dynamicMenuItem.ClassName, dynamicMenuItem.AssemblyName);
            MessageBox.Show(str, dynamicMenuItem.Text);
        }
    }


    /// <summary>
    /// A menu item that also holds the assembly and class names read from a plug-in configuration
    /// row.
    /// </summary>
    public class DynamicMenuItem : System.Windows.Forms.MenuItem
    {
        public string AssemblyName;
        public string ClassName;

        public DynamicMenuItem(string text, System.EventHandler onClick)
            : base(text, onClick)
        { }
    }
}
