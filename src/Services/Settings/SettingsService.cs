/*
 * Owns the input, graphics and audio settings groups and stores all three as one JSON file under
 * the persistent data path. The constructor subscribes to the application's quitting event, so the
 * settings are written when the app quits. Load must be called separately to read an existing
 * file, and it overwrites the groups in place.
 */
using System;
using System.IO;
using Game.Infrastructure.Injection.ServiceLocator;
using UnityEngine;

namespace Game.Infrastructure.Core.Services.Settings
{
    [Serializable]
    public class SettingsService : ISettingsService, IService
    {
        private const string FileName = "settings.json";
        private const string SavePath = "Settings";
        
        [field: SerializeField] public InputSettings Input { get; private set; } = new();
        [field: SerializeField] public GraphicsSettings Graphics { get; private set; } = new();
        [field: SerializeField] public AudioSettings Audio { get; private set; } = new();

        public SettingsService()
        {
            Application.quitting += OnApplicationQuit;
        }

        private void OnApplicationQuit()
        {
            // The handler detaches before saving, so this instance saves once per quit
            // subscription.
            Application.quitting -= OnApplicationQuit;
            Save();
        }

        public void Save()
        {
            string path = Path.Combine(Application.persistentDataPath, SavePath, FileName);
            string directory = Path.GetDirectoryName(path);
            
            if (directory != null && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string json = JsonUtility.ToJson(this);

            File.WriteAllText(path, json);
        }

        public void Load()
        {
            string path = Path.Combine(Application.persistentDataPath, SavePath, FileName);
            if (File.Exists(path))
            {
                string json = File.ReadAllText(path);
                // When no file exists, Load leaves the default values from the settings classes in
                // place.
                JsonUtility.FromJsonOverwrite(json, this);
            }
        }
    }
}
