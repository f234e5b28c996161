/*
 * Holds the state of a progress display: an optional progress value, a caption and a visibility
 * flag. Each setter stores the value and raises OnPropertyChanged only when the value really
 * changes. Reset clears progress and caption but leaves IsVisible as it was.
 */
using System;

using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    class ProgressViewModel : BaseViewModel
    {
        // ----- Fields -----

        double? _progress;
        string _text;

        bool _isVisible;

        // ----- Properties -----

        public double? Progress
        {
            get => _progress;
            set
            {
                // Nullable.Equals treats two nulls as equal and null against a number as unequal,
                // so setting null twice raises one notification, not two.
                if (Nullable.Equals(_progress, value))
                    return;
                _progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                // The comparison is ordinal and case-sensitive, so going from "ok" to "OK" still
                // counts as a change and notifies.
                if (String.Equals(_text, value, StringComparison.Ordinal))
                    return;
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        // ----- Methods -----

        public void Reset()
        {
            // IsVisible is not touched here, so a caller that wants the display hidden must set it
            // separately.
            Progress = null;
            Text = String.Empty;
        }
    }
}
