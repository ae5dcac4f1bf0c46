// Stand-in for the player's settings (host side): where Application.persistentDataPath points.
namespace StandIn
{
    public static class AppSettings
    {
        // null: a folder under the user's home (~/.local/share/SpaceCoop), created on demand.
        public static string PersistentDataPath { get; set; }
    }
}
