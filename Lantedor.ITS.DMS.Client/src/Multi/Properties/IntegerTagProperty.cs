namespace Lantedor.ITS.DMS.Client.Multi.Properties
{
    /// <summary>
    /// A whole number between Minimum and Maximum.
    /// </summary>
    public class IntegerTagProperty : TagProperty
    {
        public int Value { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; } = int.MaxValue;

        public override bool HasValue => true;
    }
}
