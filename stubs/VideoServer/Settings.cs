// Part of the video server replacement (stubs/VideoServer): stands in for the video-surveillance
// server that the app and BrirarelLib talk to. The shape of its settings file.
using System.Text.Json;

namespace VideoServer;

public class Settings
{
    public int KeepAliveSeconds { get; set; } = 10;
    public int SessionTimeoutSeconds { get; set; } = 60;
    public int FrameRate { get; set; } = 25;
    public List<UserSettings> Users { get; set; } = new();
    public List<ChannelSettings> Channels { get; set; } = new();
    public SiteSettings Sites { get; set; } = new();

    public static Settings Load(string path) =>
        JsonSerializer.Deserialize<Settings>(File.ReadAllText(path), new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip });
}

public class UserSettings
{
    public string Login { get; set; }
    public string Password { get; set; } = "";
    /// <summary>Internal or ActiveDirectory.</summary>
    public string Type { get; set; } = "Internal";
    public int SessionLimit { get; set; } = 1;
    public bool MobileAccess { get; set; } = true;
    /// <summary>Log-in is refused from this hour (server local time) up to BannedToHour.</summary>
    public int? BannedFromHour { get; set; }
    public int? BannedToHour { get; set; }
    public bool CanReceiveSound { get; set; }
    public bool CanPtz { get; set; }
    public bool CanViewArchive { get; set; }
}

public class ChannelSettings
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; } = "";
    public int Rotation { get; set; }
    public bool Archive { get; set; }
    /// <summary>Recording now: sent to the client as its ArchiveRecState info text.</summary>
    public bool Recording { get; set; }
    public bool Sound { get; set; }
    public bool SoundArchive { get; set; }
    public List<SpanSettings> Recorded { get; set; } = new();
    public PtzSettings Ptz { get; set; }
}

public class SpanSettings
{
    public double FromMinutesAgo { get; set; }
    public double ToMinutesAgo { get; set; }
}

public class PtzSettings
{
    public bool Zoom { get; set; }
    public bool ManualFocus { get; set; }
    public bool AutoFocus { get; set; }
    public bool MoveTo { get; set; }
    public string Move { get; set; } = "";
    public string ContinuousMove { get; set; } = "";
    public List<PresetSettings> Presets { get; set; } = new();
}

public class PresetSettings
{
    public string Name { get; set; }
    public double Pan { get; set; }
    public double Tilt { get; set; }
    public int Zoom { get; set; }
}

public class SiteSettings
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public List<Guid> Channels { get; set; } = new();
    public List<SiteSettings> Sites { get; set; } = new();
}
