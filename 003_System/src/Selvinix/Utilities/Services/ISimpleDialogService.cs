using System.Threading.Tasks;

namespace Selvinix.Utilities.Services
{
    /// <summary>
    /// Zeigt Fehler und Hinweise an.
    /// </summary>
    public interface ISimpleDialogService
    {
        Task ShowErrorAsync(string message, string title = null, string headline = null);

        Task ShowInfoAsync(string message, string title = null, string headline = null);
    }
}
