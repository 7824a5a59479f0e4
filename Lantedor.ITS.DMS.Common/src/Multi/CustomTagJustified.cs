/*
 * Justified tags fall back to "[jl2]description[jl4]" followed by the base default value.
 */
namespace Lantedor.ITS.DMS.Common.Multi
{
    public abstract class CustomTagJustified : CustomTag
    {
        protected abstract string DefaultDescription { get; }

        public override string DefaultValue => $@"[jl2]{DefaultDescription}[jl4]" + base.DefaultValue;
    }
}
