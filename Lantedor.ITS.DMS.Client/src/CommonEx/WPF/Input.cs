namespace Lantedor.Plugins.CommonEx.WPF
{
    /// <summary>
    /// The answers of an <see cref="EmoMessageBox"/>: its first or second button. Ok is the first
    /// button. None and IgnoreInput are no button: None when the box was closed without an answer,
    /// IgnoreInput when the caller does not wait for one.
    /// </summary>
    public enum Input
    {
        None,
        Input1,
        Input2,
        IgnoreInput,
        Ok = Input1
    }
}
