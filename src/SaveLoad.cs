using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The player's saved options, read from options.json under Application.persistentDataPath.
/// </summary>
public static class SaveLoad {
    public const string FileName = "options.json";

    public class SavedOptions {
        // Mixer levels in dB; 0 is full volume.
        public float MusicVolume { get; set; }
        public float SFXVolume { get; set; }
    }

    public static SavedOptions Options = new SavedOptions();

    /// <summary>
    /// Reads the saved options when there are any, else falls back to the defaults.
    /// </summary>
    public static void Load() {
        string path = Path.Combine(Application.persistentDataPath, FileName);
        if (File.Exists(path)) {
            Options = JsonSerializer.Deserialize<SavedOptions>(File.ReadAllText(path));
        } else {
            Options = new SavedOptions();
        }
    }
}
