/*
 * Exposes one shared application settings object through Default, created once at type
 * initialization and wrapped by ApplicationSettingsBase.Synchronized for use from several threads.
 */
using System.Diagnostics.CodeAnalysis;
using RalleLinHelper.Properties;

namespace RalleLinHelper.Properties
{    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// The static initializer runs once, so every caller of Default gets this same wrapped
        /// instance.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
