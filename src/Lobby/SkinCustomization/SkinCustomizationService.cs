/*
 * Keeps the player's skin choice in memory and stores it as JSON in a Saves folder under Unity's
 * persistent data path. Each read reloads the file when it exists, replacing the held data;
 * otherwise whatever is held in memory is returned. Each set writes the file at once, creating the
 * folder first.
 */
using Game.Infrastructure.Injection.ServiceLocator;
using System.IO;
using UnityEngine;
using Game.Infrastructure.Utils;

namespace Game.Infrastructure.Core.Lobby.SkinCustomization
{
	public class SkinCustomizationService : ISkinCustomizationService, IService
	{
		private const string FileName = "skin_save.json";
		private const string SavePath = "Saves";

		private SkinData _skinData;

		public SkinData GetSkinData()
		{
			Load();
			return _skinData;
		}

		public void SetSkinData(SkinData skinData)
		{
			_skinData = skinData;
			this.Log(_skinData.BodyColorMain);
			Save();
		}

		private void Save()
		{
			string path = Path.Combine(Application.persistentDataPath, SavePath, FileName);

			var directory = Path.GetDirectoryName(path);
			if (directory != null && !Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			string json = JsonUtility.ToJson(_skinData);
			File.WriteAllText(path, json);
		}

		private void Load()
		{
			string path = Path.Combine(Application.persistentDataPath, SavePath, FileName);

			if (File.Exists(path))
			{
				string json = File.ReadAllText(path);
				_skinData = JsonUtility.FromJson<SkinData>(json);
			}
		}
	}
}
