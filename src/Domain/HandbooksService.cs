using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace SolriLia.Apps.Domain
{
    /// <summary>
    /// The saved handbooks and the current one, kept in the application's properties, which the
    /// platform persists, so that they outlive a restart.
    /// </summary>
    public static class HandbooksService
    {
        const string HandbooksKey = "Handbooks";
        const string CurrentHandbookKey = "CurrentHandbookId";

        static IDictionary<string, object> Properties => Application.Current.Properties;

        static string CurrentHandbookId => Properties.TryGetValue(CurrentHandbookKey, out var id) ? (string)id : null;

        public static List<Handbook> GetHandbooks()
        {
            return Properties.TryGetValue(HandbooksKey, out var json)
                ? JsonConvert.DeserializeObject<List<Handbook>>((string)json)
                : new List<Handbook>();
        }

        public static Handbook GetHandbook(string id)
        {
            return GetHandbooks().FirstOrDefault(h => h.Id == id);
        }

        public static Handbook GetCurrentHandbook()
        {
            return GetHandbook(CurrentHandbookId);
        }

        public static void SaveAndSetCurrentHandbook(Handbook handbook)
        {
            Save(handbook.Id, handbook, handbook.Id);
        }

        /// <summary>
        /// Replaces the handbook saved under <paramref name="id"/>, which may differ from the
        /// handbook's own Id; when it was current, the new one is current.
        /// </summary>
        public static void UpdateHandbook(string id, Handbook handbook)
        {
            Save(id, handbook, CurrentHandbookId == id ? handbook.Id : CurrentHandbookId);
        }

        /// <summary>
        /// When the deleted handbook was current, the first remaining one becomes current, or none.
        /// </summary>
        public static void DeleteHandbook(string id)
        {
            var handbooks = GetHandbooks();
            handbooks.RemoveAll(h => h.Id == id);
            Store(handbooks, CurrentHandbookId == id ? handbooks.FirstOrDefault()?.Id : CurrentHandbookId);
        }

        static void Save(string id, Handbook handbook, string currentId)
        {
            var handbooks = GetHandbooks();
            int index = handbooks.FindIndex(h => h.Id == id);
            if (index < 0)
            {
                handbooks.Add(handbook);
            }
            else
            {
                handbooks[index] = handbook;
            }
            Store(handbooks, currentId);
        }

        static void Store(List<Handbook> handbooks, string currentId)
        {
            Properties[HandbooksKey] = JsonConvert.SerializeObject(handbooks);
            Properties[CurrentHandbookKey] = currentId;
            Application.Current.SavePropertiesAsync();
        }
    }
}
