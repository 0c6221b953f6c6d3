using System;
using System.Configuration;

namespace ScreencastRecorder
{
    public class MIRINIAPersistence : ApplicationSettingsBase
    {
        [UserScopedSetting, DefaultSettingValue("")]
        public string UnsavedFiles
        {
            get
            {
                return (string)this["UnsavedFiles"];
            }
            set
            {
                this["UnsavedFiles"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string UserName
        {
            get
            {
                return (string)this["UserName"];
            }
            set
            {
                this["UserName"] = value;
            }
        }

        [UserScopedSetting,
        DefaultSettingValue("")]
        public string SaveDir
        {
            get
            {
                return (string)this["SaveDir"];
            }
            set
            {
                this["SaveDir"] = value;
            }
        }
        [UserScopedSetting,
        DefaultSettingValue("")]
        public string Token
        {
            get
            {
                return (string)this["Token"];
            }
            set
            {
                this["Token"] = value;
            }
        }

        [UserScopedSetting,
        DefaultSettingValue("")]
        public string Hash
        {
            get
            {
                return (string)this["Hash"];
            }
            set
            {
                this["Hash"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedProgram
        {
            get
            {
                return (string)this["SelectedProgram"];
            }
            set
            {
                this["SelectedProgram"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("100")]
        public int Left
        {
            get
            {
                return (int)this["Left"];
            }
            set
            {
                this["Left"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("640")]
        public int Width
        {
            get
            {
                return (int)this["Width"];
            }
            set
            {
                this["Width"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("100")]
        public int Top
        {
            get
            {
                return (int)this["Top"];
            }
            set
            {
                this["Top"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("480")]
        public int Height
        {
            get
            {
                return (int)this["Height"];
            }
            set
            {
                this["Height"] = value;
            }
        }

        private static int StringToInt32(string value)
        {
            try
            {
                return Int32.Parse(value);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }

    internal static class Persistence
    {
        private static MIRINIAPersistence pr;

        public static MIRINIAPersistence Persistor
        {
            get
            {
                if (pr == null)
                {
                    pr = new MIRINIAPersistence();
                }
                return pr;
            }
        }
    }
}
