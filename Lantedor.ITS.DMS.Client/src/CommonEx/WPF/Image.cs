namespace Lantedor.Plugins.CommonEx.WPF
{
    /// <summary>
    /// The picture an <see cref="EmoMessageBox"/> shows beside its message.
    /// </summary>
    public enum Image
    {
        None,
        Information,
        Question,
        Warning,
        Caution,
        Error,
        ScenarioSuccessful,
        ScenarioFailed
    }
}
