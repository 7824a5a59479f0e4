// Stand-in for the platform SDK (Lantedor.Sdk): report pages, their fields and filters.
// Compile-only: the desktop and WPF do not run here.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Lantedor.Sdk.Workspace.Pages
{
    /// <summary>
    /// A report: the platform runs its query with the filters shown and lists the rows by Fields.
    /// </summary>
    public abstract class ReportPage : Page
    {
        public abstract List<ReportField> Fields { get; }

        protected virtual ReportFilter CustomFilter => null;

        protected virtual bool DisplayEntityFilter => false;

        protected virtual bool DisplayTimeRangeFilter => false;

        protected virtual List<EntityType> EntityTypes => new List<EntityType>();

        protected virtual SortDescriptionCollection CustomSortDescriptionCollection => new SortDescriptionCollection();

        /// <summary>
        /// Restores the state Serialize saved with the report.
        /// </summary>
        protected abstract void Deserialize(byte[] data);

        protected abstract byte[] Serialize();
    }

    /// <summary>
    /// A column of the report's rows; Name is the key of the row's field.
    /// </summary>
    public class ReportField
    {
        public ReportFieldType Type { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// The field names the source of the row (an entity, a time).
        /// </summary>
        public bool IsSource { get; set; }
    }

    public enum ReportFieldType
    {
        Text,
        Int,
        Guid,
        DateTime,
        Entity
    }

    /// <summary>
    /// A filter panel of a report: Content is shown, FilterData travels with the query.
    /// </summary>
    public abstract class ReportFilter
    {
        public UIElement Content { get; protected set; }

        protected abstract string FilterName { get; }

        protected abstract string FilterData { get; set; }

        protected virtual bool IsStateValid => true;

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Tells the report that the filter changed.
        /// </summary>
        protected void OnModified()
        {
        }
    }
}
