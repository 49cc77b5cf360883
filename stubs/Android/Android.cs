// Stand-in for the Android platform (Mono.Android and AndroidX.Core) that the androidcctv.Droid code
// calls, only those members: the phone's storage is a real folder under the device folder, and a
// notification is recorded and printed instead of drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
    public class Context { }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API 33 here, whereas Android reports the level of the device running
            /// the app.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        /// <summary>The shared storage folder: DEVICE_FOLDER/storage/NAME, else under a temp folder.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(
            System.Environment.GetEnvironmentVariable("DEVICE_FOLDER") ?? Path.Combine(Path.GetTempPath(), "androidcctv-device"),
            "storage", type));
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    public partial class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel
    {
        /// <summary>
        /// Name and importance are dropped here; Android's channel keeps both.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
        public string Id { get; }
    }

    public class Notification
    {
        public string ChannelId, Title, Text;
        public Android.Graphics.Bitmap Picture;
        public override string ToString() =>
            $"{Title}: {Text}" + (Picture == null ? " (no picture)" : $" (picture {Picture.Width}x{Picture.Height})");
    }
}

namespace Android.Graphics
{
    public class Bitmap
    {
        public int Width, Height;
    }

    public static class BitmapFactory
    {
        /// <summary>Reads a JPEG's size from its frame header; null when the data is no JPEG, as Android gives.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var reader = new BinaryReader(stream);
            // Only a JPEG frame header is read, for width and height, and no pixels are decoded;
            // Android's BitmapFactory also decodes other formats such as PNG.
            if (stream.Length - stream.Position < 4 || reader.ReadByte() != 0xFF || reader.ReadByte() != 0xD8)
                return null;
            while (stream.Length - stream.Position >= 9 && reader.ReadByte() == 0xFF)
            {
                int marker = reader.ReadByte();
                int length = reader.ReadByte() << 8 | reader.ReadByte();
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    reader.ReadByte();
                    int height = reader.ReadByte() << 8 | reader.ReadByte();
                    return new Bitmap { Height = height, Width = reader.ReadByte() << 8 | reader.ReadByte() };
                }
                stream.Seek(length - 2, SeekOrigin.Current);
            }
            return null;
        }
    }
}

namespace Android.Media
{
    public static class MediaScannerConnection
    {
        public static void ScanFile(Android.Content.Context context, string[] paths, string[] mimeTypes, object callback)
        {
            // Only prints the paths; nothing is scanned and the callback is never called, unlike
            // Android.
            Console.WriteLine("[media scanner] " + string.Join(", ", paths));
        }
    }
}

namespace AndroidX.Core.App
{
    using Android.App;

    public class NotificationManagerCompat
    {
        /// <summary>Every notification shown, oldest first.</summary>
        public static List<Notification> Posted { get; } = new List<Notification>();

        public static NotificationManagerCompat From(Android.Content.Context context) => new NotificationManagerCompat();

        /// <summary>
        /// Does nothing here; Android registers the channel.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }

        /// <summary>
        /// The id is ignored, so posting again with the same id adds a new entry, where Android
        /// replaces the notification already shown.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (Posted) Posted.Add(notification);
            Console.WriteLine("[notification] " + notification);
        }
    }

    public static class NotificationCompat
    {
        public const int PriorityDefault = 0;
        public const int DefaultVibrate = 2;

        public class Style
        {
            internal Android.Graphics.Bitmap Picture;
        }

        public class BigPictureStyle : Style
        {
            public BigPictureStyle BigPicture(Android.Graphics.Bitmap picture) { Picture = picture; return this; }
            public BigPictureStyle SetSummaryText(string text) => this;
        }

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Android.Content.Context context, string channelId) { notification.ChannelId = channelId; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetStyle(Style style) { notification.Picture = style.Picture; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetPriority(int priority) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetDefaults(int defaults) => this;
            public Notification Build() => notification;
        }
    }
}
