/*
 * Base for item state payloads. A subclass writes its public fields as UTF-8 JSON bytes, the
 * byte[] form that item actions take in and return as State and that visuals read back with
 * Deserialize.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Game.Infrastructure.Core.Interactions.World.Actions.Base
{
    [Serializable]
    public class ItemStateData
    {
        /// <summary>
        /// SerializeObject is given the runtime instance, so a subclass's own fields are written
        /// too.
        /// </summary>
        public byte[] Serialize()
        {
            var json = JsonConvert.SerializeObject(this);
            return Encoding.UTF8.GetBytes(json);
        }

        /// <summary>
        /// Null or empty data, or JSON that parses to null such as the text null, yields a new
        /// default T instead of null, so callers can read fields without a null check.
        /// </summary>
        public static T Deserialize<T>(byte[] data) where T : ItemStateData, new()
        {
            if (data == null || data.Length == 0) return new T();

            var result = JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
            return result ?? new T();
        }
    }
}
