/*
 * Tests Form1 by running it in a fresh AppDomain whose configuration file is the program's .config
 * or an edited copy, so each run reads settings as a started program would. Steps exchange data
 * through the domain's "arg" and "result" slots, because a CrossAppDomainDelegate takes no
 * parameters and returns nothing. Afterwards the tests read the saved placement back from the
 * .config or compare the Tools menu built from the PlugIns section.
 */
using Xunit;

namespace PlugIns_CS.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// The .config beside the test binaries; exit runs write into it, so later runs and
        /// SavedValue see those values.
        /// </summary>
        private static readonly string configPath =
            System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PlugIns_CS.exe.config");

        // Runs a step in a new AppDomain that reads configFile, as Main's domain reads the
        // program's .config, and hands back what the step stored under "result".
        private static object RunAsProgram(string configFile, System.CrossAppDomainDelegate step, object arg)
        {
            System.AppDomainSetup setup = new System.AppDomainSetup();
            setup.ApplicationBase = System.AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = configFile;
            // Unload sits in finally, so the domain is discarded even if the step throws, and the
            // next run reads its configuration again.
            System.AppDomain domain = System.AppDomain.CreateDomain("PlugIns_CS", null, setup);
            try
            {
                domain.SetData("arg", arg);
                domain.DoCallBack(step);
                return domain.GetData("result");
            }
            finally
            {
                System.AppDomain.Unload(domain);
            }
        }

        private static void PlaceAndExit()
        {
            Form1 form = new Form1();
            form.Show();
            // Bounds are set after Show, so any placement the form applies while showing is
            // replaced by the test's rectangle before exit saves it.
            form.Bounds = (System.Drawing.Rectangle) System.AppDomain.CurrentDomain.GetData("arg");
            form.Menu.MenuItems[0].MenuItems[0].PerformClick();
            // True only if the click closed and disposed the form.
            System.AppDomain.CurrentDomain.SetData("result", form.IsDisposed);
        }

        private static void Start()
        {
            Form1 form = new Form1();
            form.Show();
            // Bounds after Show reflect the placement the form restored at start.
            System.AppDomain.CurrentDomain.SetData("result", form.Bounds);
        }

        private static void ReadToolsMenu()
        {
            System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();
            foreach (System.Windows.Forms.MenuItem item in new Form1().Menu.MenuItems[1].MenuItems)
            {
                DynamicMenuItem plugIn = item as DynamicMenuItem;
                // Plug-in entries are encoded as Text|AssemblyName|ClassName; other items, such as
                // the "-" separator, give only their text.
                items.Add(plugIn == null ? item.Text : item.Text + "|" + plugIn.AssemblyName + "|" + plugIn.ClassName);
            }
            System.AppDomain.CurrentDomain.SetData("result", items.ToArray());
        }

        private static string SavedValue(string key)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load(configPath);
            System.Xml.XmlNodeList nodeList = xmlDoc.SelectNodes("configuration/appSettings/add[@key='" + key + "']");
            // Exactly one match also shows that a repeated exit updates the entry rather than
            // adding another.
            Assert.Single(nodeList);
            return nodeList[0].Attributes["value"].Value;
        }

        [Fact]
        public void ExitClosesTheWindowAndSavesItsPlacementInPlace()
        {
            Assert.True((bool) RunAsProgram(configPath, PlaceAndExit, new System.Drawing.Rectangle(40, 50, 400, 300)));
            Assert.Equal("40,50", SavedValue("LastLeftTopPosition"));
            Assert.Equal("400,300", SavedValue("LastSize"));

            // A second exit with other bounds must overwrite the first values.
            RunAsProgram(configPath, PlaceAndExit, new System.Drawing.Rectangle(70, 80, 500, 200));
            Assert.Equal("70,80", SavedValue("LastLeftTopPosition"));
            Assert.Equal("500,200", SavedValue("LastSize"));
        }

        [Fact]
        public void StartRestoresThePlacementSavedOnExit()
        {
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(120, 90, 450, 220);
            RunAsProgram(configPath, PlaceAndExit, bounds);
            Assert.Equal(bounds, RunAsProgram(configPath, Start, null));
        }

        [Fact]
        public void ToolsListsThePlugInsOfTheConfigurationAfterASeparator()
        {
            Assert.Equal(new string[] {
                "&Standard tool", "-",
                "Calculator|Calculator.dll|Calculator.CalculatorTool",
                "Notes|Notes.dll|Notes.NotesTool"},
                RunAsProgram(configPath, ReadToolsMenu, null));
        }

        [Fact]
        public void ToolsHoldsOnlyTheStandardToolWhenNoPlugInIsListed()
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load(configPath);
            // RemoveAll clears the section's children and attributes, leaving an empty PlugIns
            // element; the copy goes to a temp file so the shared .config is unchanged.
            xmlDoc.SelectSingleNode("configuration/TypicalWinFormsApp/PlugIns").RemoveAll();
            string emptyPath = System.IO.Path.GetTempFileName();
            xmlDoc.Save(emptyPath);

            // Without plug-ins, the separator is absent as well.
            Assert.Equal(new string[] { "&Standard tool" }, RunAsProgram(emptyPath, ReadToolsMenu, null));
            System.IO.File.Delete(emptyPath);
        }
    }
}
