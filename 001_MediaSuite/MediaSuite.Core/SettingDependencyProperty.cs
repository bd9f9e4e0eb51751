using System;
using System.Windows;

namespace MediaSuite.Core
{
    /// <summary>
    /// A dependency property backed by a setting: its default is the stored value and each change
    /// is stored.
    /// </summary>
    public class SettingDependencyProperty
    {
        public DependencyProperty Property { get; private set; }

        /// <summary>
        /// The setting behind the property, for readers that are not its owner.
        /// </summary>
        public SettingProperty Setting { get; private set; }

        public static SettingDependencyProperty Register(SettingProperty setting, Type ownerType)
        {
            PropertyMetadata metadata = new PropertyMetadata(SettingManager.GetSettingValue(setting), (d, e) => SettingManager.SetSettingValue(setting, e.NewValue));
            return new SettingDependencyProperty { Property = DependencyProperty.Register(setting.Name, setting.Type, ownerType, metadata), Setting = setting };
        }
    }
}
