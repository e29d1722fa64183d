/*
 * Lists the saved handbooks in a picker, with an add entry last. OpenPicker reloads the list from
 * HandbooksService and focuses the picker, and a choice raises OnHandbookSelected with the
 * handbook's Id, or with IsAddNew for the add entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriLia.Apps.Domain;
using Xamarin.Forms;

namespace SolriLia.Apps.ContentPages
{
    public class HandbookEventArgs : EventArgs
    {
        public string Id { get; set; }
        public bool IsAddNew { get; set; }
    }

    /// <summary>
    /// Picker of the saved handbooks, with an entry to add one more last.
    /// </summary>
    public class HandbookPickerView : ContentView
    {
        readonly Picker _picker = new Picker { Title = Texts.ChooseHandbook };
        List<Handbook> _handbooks = new List<Handbook>();

        public event EventHandler OnHandbookSelected;

        public HandbookPickerView()
        {
            Content = _picker;
            _picker.SelectedIndexChanged += (sender, e) =>
            {
                int index = _picker.SelectedIndex;
                // When nothing is selected (index -1), no event is raised.
                if (index >= 0)
                {
                    // Items follow _handbooks in order, then the add entry: with two handbooks,
                    // index 1 gives the second Id and index 2 gives IsAddNew.
                    OnHandbookSelected?.Invoke(this, index < _handbooks.Count
                        ? new HandbookEventArgs { Id = _handbooks[index].Id }
                        : new HandbookEventArgs { IsAddNew = true });
                }
            };
        }

        public void OpenPicker()
        {
            _handbooks = HandbooksService.GetHandbooks();
            _picker.ItemsSource = _handbooks.Select(h => h.Name ?? h.Id).Concat(new[] { Texts.PlusAddMore }).ToList();
            _picker.Focus();
        }
    }
}
