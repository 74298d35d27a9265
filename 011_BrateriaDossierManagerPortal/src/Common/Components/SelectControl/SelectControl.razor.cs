/*
 * Backs a Blazor dropdown whose options carry struct keys. The parent supplies the option list and
 * a SelectedOption holder. When the user picks an entry, ChangeInput writes the chosen key into
 * that holder and raises SelectedOptionChanged with it. IsValid records whether the last input
 * matched an option. Options are compared by key alone.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Brateria.DossierManager.Portal.Common.Components.SelectControl
{
    public partial class SelectControl<TKey> : ComponentBase where TKey : struct
    {
        [Parameter, EditorRequired]
        public string IdName { get; set; }

        /// <summary>
        /// For example, IdName "status" gives "statusError".
        /// </summary>
        public string IdNameError => IdName + "Error";

        [Parameter, EditorRequired]
        public bool? IsValid { get; set; }

        [Parameter, EditorRequired]
        public IReadOnlyCollection<SelectOption<TKey>> PossibleOptions { get; set; } = new List<SelectOption<TKey>>();

        private TKey? SelectedOptionKey
        {
            get => SelectedOption?.Key;
            // Needs a holder to write into, and raises the callback only when the key actually
            // differs, so setting the same key again fires nothing.
            set
            {
                if (SelectedOption == null)
                    throw new InvalidOperationException("SelectedOption is required!");

                if (!EqualityComparer<TKey?>.Default.Equals(SelectedOption.Key, value))
                {
                    SelectedOption.Key = value;
                    SelectedOptionChanged.InvokeAsync(SelectedOption);
                }
            }
        }

        private void ChangeInput(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();

            if (string.IsNullOrEmpty(value))
            {
                IsValid = false;
                return;
            }

            // The posted value arrives as text, so matching compares each key's string form with
            // it.
            if (PossibleOptions.Any(option => option.Key.ToString() == value))
            {
                IsValid = true;
                if (SelectedOption is not null)
                {
                    SelectedOption.Key = PossibleOptions.First(option => option.Key.ToString() == value).Key;
                    SelectedOptionChanged.InvokeAsync(SelectedOption);
                }
            }
            else
            {
                IsValid = false;
            }
        }

        [Parameter, EditorRequired]
        public SelectedOption<TKey> SelectedOption { get; set; }

        [Parameter]
        public EventCallback<SelectedOption<TKey>> SelectedOptionChanged { get; set; }
        
        /// <summary>
        /// Strings within maxLength pass through and null becomes empty; otherwise "Dossier" with
        /// maxLength 4 yields "Doss…".
        /// </summary>
        private static string TruncateWithEllipsis(string input, int maxLength)
        {
            if (string.IsNullOrEmpty(input) || input.Length <= maxLength)
                return input ?? string.Empty;
            
            return input[..maxLength] + "…";
        }
    }

    public class SelectedOption<T> where T : struct
    {
        public T? Key { get; set; }
    }

    public class SelectOption<T> : IEquatable<SelectOption<T>> where T : struct
    {
        public required T Key { get; init; }
        public required string Value { get; init; }

        /// <summary>
        /// Only Key is compared, so options with equal keys but different Value text count as
        /// equal, matching GetHashCode.
        /// </summary>
        public bool Equals(SelectOption<T>? other)
        {
            if (other is null)
                return false;

            return Key.Equals(other.Key);
        }

        public override bool Equals(object? obj)
        {
            if (obj is not SelectOption<T> other)
                return false;
            return Equals(other);
        }

        public override int GetHashCode() => Key.GetHashCode();
    }
}
