using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Security.Cryptography;
using System.ComponentModel;
using System.IO.Compression;

namespace PAN1760A_Unzipper
{
    public class App : Application
    {
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {

            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        }


        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            PAN1760A_Unzipper.App app = new PAN1760A_Unzipper.App();
            app.InitializeComponent();
            app.Run();
        }
    }

    class Package
    {
        public static readonly string PackageFileName = "pan1760a_usb_v1_0.zip";
        public static readonly byte[] PackageMd5Sum = new byte[] { 0x7d, 0x4a, 0xfe, 0x0a, 0xd8, 0x55, 0x41, 0x03, 0x4d, 0xb9, 0x7e, 0x9f, 0x05, 0x1e, 0x58, 0x3e };
    }

    public class ScrollingTextBox : TextBox
    {
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            this.CaretIndex = Text.Length;
            this.ScrollToEnd();
        }
    }

    namespace Properties
    {
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
        internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
        {
            private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
            public static Settings Default
            {
                get
                {
                    return defaultInstance;
                }
            }
        }

    }
}


namespace PAN1760A_Unzipper.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("PAN1760A_Unzipper.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }
}
