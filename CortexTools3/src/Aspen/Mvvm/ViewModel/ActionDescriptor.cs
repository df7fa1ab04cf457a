namespace Aspen.Mvvm.ViewModel
{
    /// <summary>
    /// The action in progress.
    /// </summary>
    public enum ActionDescriptor
    {
        None = 0,
    }
}
