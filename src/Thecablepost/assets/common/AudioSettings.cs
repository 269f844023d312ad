/*
 * Keeps four bus volume percentages in one static settings object, saves them as JSON in the user
 * data directory, and sends them to Godot's audio server. Load replaces Data from the file or with
 * defaults and then calls Apply. The per-bus setters change Data and the matching bus at once, but
 * nothing reaches disk until Save is called.
 */
using Godot;
using System;
using System.Text.Json;

namespace Thecablepost.assets.common;

/// <summary>
/// Serializable percentages; each defaults to 100, which maps to 0 dB.
/// </summary>
public class AudioSettingsData
{
    public int MasterVolume { get; set; } = 100;
    public int MusicVolume { get; set; } = 100;
    public int SfxVolume { get; set; } = 100;
    public int DialogVolume { get; set; } = 100;
}

public static class AudioSettings
{
    private const string SettingsPath = "user://audio_settings.json";

    public static AudioSettingsData Data { get; private set; } = new();

    /// <summary>
    /// A missing file and an unreadable or unparsable file both fall back to all-100 defaults, so
    /// every bus is set once Load returns.
    /// </summary>
    public static void Load()
    {
        if (!FileAccess.FileExists(SettingsPath))
        {
            Data = new AudioSettingsData();
            Apply();
            return;
        }

        try
        {
            using var file = FileAccess.Open(SettingsPath, FileAccess.ModeFlags.Read);
            var json = file.GetAsText();
            // A JSON literal null deserializes to null and also falls back to defaults.
            Data = JsonSerializer.Deserialize<AudioSettingsData>(json) ?? new AudioSettingsData();
        }
        catch (Exception e)
        {
            GD.PrintErr("Failed to load audio settings: " + e.Message);
            Data = new AudioSettingsData();
        }

        Apply();
    }

    public static void Save()
    {
        try
        {
            // Write mode replaces any earlier contents; a failure is only logged, and Data is left
            // as it was.
            using var file = FileAccess.Open(SettingsPath, FileAccess.ModeFlags.Write);
            var json = JsonSerializer.Serialize(Data);
            file.StoreLine(json);
        }
        catch (Exception e)
        {
            GD.PrintErr("Failed to save audio settings: " + e.Message);
        }
    }

    public static void Apply()
    {
        SetBusVolume("Master", Data.MasterVolume);
        SetBusVolume("Music", Data.MusicVolume);
        SetBusVolume("SFX", Data.SfxVolume);
        SetBusVolume("Dialog", Data.DialogVolume);
    }

    private static void SetBusVolume(string busName, int volumePercent)
    {
        int busIndex = AudioServer.GetBusIndex(busName);
        if (busIndex == -1)
        {
            GD.PrintErr($"Audio bus '{busName}' not found");
            return;
        }

        // Converts a linear fraction to decibels: 50 gives 0.5, about -6 dB; 100 gives 0 dB. Zero
        // or below is pinned to -80 dB, because the log of zero would be negative infinity.
        float db = volumePercent <= 0 ? -80f : Mathf.LinearToDb(volumePercent / 100f);
        AudioServer.SetBusVolumeDb(busIndex, db);
    }

    // Convenience setters that clamp and apply immediately
    public static void SetMasterVolume(int percent)
    {
        Data.MasterVolume = Mathf.Clamp(percent, 0, 100);
        SetBusVolume("Master", Data.MasterVolume);
    }

    public static void SetMusicVolume(int percent)
    {
        Data.MusicVolume = Mathf.Clamp(percent, 0, 100);
        SetBusVolume("Music", Data.MusicVolume);
    }

    public static void SetSfxVolume(int percent)
    {
        Data.SfxVolume = Mathf.Clamp(percent, 0, 100);
        SetBusVolume("SFX", Data.SfxVolume);
    }

    public static void SetDialogVolume(int percent)
    {
        Data.DialogVolume = Mathf.Clamp(percent, 0, 100);
        SetBusVolume("Dialog", Data.DialogVolume);
    }
}
