using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selvinix.Utilities.Services
{
    /// <summary>
    /// Öffnet Fenster zu View-Models, fragt den Benutzer und zeigt Datei-Dialoge.
    /// </summary>
    public interface IDialogService : ISimpleDialogService
    {
        void ShowError(string message, string title = null, string headline = null);

        void ShowInfo(string message, string title = null, string headline = null);

        /// <summary>
        /// Fragt den Benutzer; answers bildet den Titel jeder Antwort auf ihre Erklärung ab.
        /// </summary>
        /// <returns>Der Index der gewählten Antwort, -1 wenn der Dialog ohne Antwort geschlossen wurde.</returns>
        int AskUser(string text, Dictionary<string, string> answers, string title = null, string headline = null);

        Task<int> AskUserAsync(string text, Dictionary<string, string> answers, string title = null, string headline = null);

        void ShowWindow(object viewModel);

        bool? ShowDialog(object viewModel);

        /// <returns>Der gewählte Pfad oder null.</returns>
        Task<string> ShowOpenFileDialogAsync(string title = null, string initialDirectory = null, string filter = null, string defaultExtension = null);

        /// <returns>Der gewählte Pfad oder null.</returns>
        Task<string> ShowSaveFileDialogAsync(string title = null, string initialDirectory = null, string filter = null);
    }
}
