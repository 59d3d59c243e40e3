using Newtonsoft.Json;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Extension methods for the Object type
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Creates a deep copy of the base class object in a new object of type T
        /// </summary>
        /// <typeparam name="B">Base class type</typeparam>
        /// <typeparam name="T">Derived class type</typeparam>
        /// <param name="instance">Object instance to clone</param>
        /// <returns>Clone of type T</returns>
        public static T CreateSubclass<B, T>(this B instance) where T : B {
            // Copies through a JSON round trip, so only members the serializer handles are carried
            // over; T must be deserializable by Newtonsoft.Json.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(instance));
        }
    }
}
