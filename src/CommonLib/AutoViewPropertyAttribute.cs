using System;

namespace SCADA.CommonLib
{
    /// <summary>
    /// Marks a property for a generated view: the caption, the icon name, and whether the input is
    /// masked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoViewPropertyAttribute : Attribute
    {
        public AutoViewPropertyAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// 图标名称
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// 是否密码输入
        /// </summary>
        public bool IsPassWord { get; set; }
    }
}
