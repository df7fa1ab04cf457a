namespace Aspen.Mvvm.ViewModel
{
    /// <summary>
    /// Token of a view model's state.
    /// </summary>
    public class ModelStateToken
    {
    }
}
