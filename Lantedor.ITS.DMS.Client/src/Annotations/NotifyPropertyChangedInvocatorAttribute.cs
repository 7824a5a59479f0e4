using System;

namespace Lantedor.ITS.DMS.Client.Annotations
{
    /// <summary>
    /// Indicates that the marked method raises <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>
    /// for the property named by its parameter (by default the caller's own name).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        /// <summary>
        /// The name of the parameter that holds the property name; null when it is the only one.
        /// </summary>
        public string ParameterName { get; }
    }
}
