using System;

namespace MediaSuite.Core
{
    /// <summary>
    /// A named, typed setting with its default; SettingManager keeps its value.
    /// </summary>
    public class SettingProperty
    {
        public string Name { get; private set; }
        public Type Type { get; private set; }
        public object DefaultValue { get; private set; }

        public static SettingProperty Register(string name, Type type, object defaultValue)
        {
            return new SettingProperty { Name = name, Type = type, DefaultValue = defaultValue };
        }
    }
}
