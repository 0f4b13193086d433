/*
 * Static generic wrappers that forward loading and saving of a named file to
 * TransmissionWebLib7.Helpers.
 */
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace TransmissionRemote7.ViewModels
{
    public class Generic
    {
        public static T Load<T>(string Name)
        {
            return TransmissionWebLib7.Helpers.LoadFile<T>(Name);
        }

        public static void Save<T>(string Name, T obj)
        {
            TransmissionWebLib7.Helpers.SaveFile<T>(Name, obj);
        }
    }
}
