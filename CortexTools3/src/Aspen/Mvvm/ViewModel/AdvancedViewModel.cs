namespace Aspen.Mvvm.ViewModel
{
    /// <summary>
    /// View model of the advanced view.
    /// </summary>
    public class AdvancedViewModel
    {
    }
}
