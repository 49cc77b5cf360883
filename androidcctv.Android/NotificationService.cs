/*
 * Implements the app's Android notification-and-storage service. ShowNotification posts a
 * big-picture notification built from a decoded image and a timestamped message. SaveToGallery
 * writes a stream into a per-day folder under the public Downloads directory and then asks the
 * media scanner to index the file. Each method does its work inside Task.Run and awaits it, and
 * the two share no state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using androidcctv.Droid;
using androidcctv.ViewModels;
using AndroidX.Core.App;
using Xamarin.Forms;
using static androidcctv.ViewModels.CctvViewModel;

namespace androidcctv.Droid
{
    public class NotificationService : INotificationService
    {
        public async Task ShowNotification(string title, string message, System.IO.MemoryStream imageSource)
        {
			await Task.Run(() =>
			{
				string channelId = "channel_id";
				// A fixed ID of 0 means each new notification replaces the previous one instead of
				// stacking.
				int notificationId = 0;
				var context = Android.App.Application.Context;
				var notificationManager = NotificationManagerCompat.From(context);

				// Android 8.0 (API 레벨 26) 이상에서는 알림 채널을 생성해야 합니다.
				if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
				{
					var channel =
						new NotificationChannel(channelId, "Channel Name", NotificationImportance.Default);
					// This runs on every call; creating a channel whose ID already exists does not
					// add a second channel.
					notificationManager.CreateNotificationChannel(channel);
				}

				// The timestamp is appended to both the summary and the content text, giving
				// "message (yyyy-MM-dd HH:mm:ss)".
				var dateTimeString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

				// Decoding starts at the stream's current position, so the caller must leave it at
				// the image start.
				var bitmap = BitmapFactory.DecodeStream(imageSource);

				// 알림 빌더 생성
				var builder = new NotificationCompat.Builder(context, channelId)
					.SetSmallIcon(Resource.Drawable.exclamation_round_180986)
					.SetStyle(new AndroidX.Core.App.NotificationCompat.BigPictureStyle()
						.BigPicture(bitmap)
						.SetSummaryText(message + " (" + dateTimeString + ")"))
					.SetContentTitle(title)
					.SetContentText(message + " (" + dateTimeString + ")")
					.SetPriority(NotificationCompat.PriorityDefault)
					.SetAutoCancel(true);

				builder.SetDefaults(NotificationCompat.DefaultVibrate);

				var notification = builder.Build();

				notificationManager.Notify(notificationId, notification);
			});
        }

        public async Task SaveToGallery(System.IO.MemoryStream stream, string fileName)
        {
            await Task.Run(() =>
            {
				// The folder name is "A" plus the current date as yyyyMMdd, which groups saved
				// files by day under Downloads/cctv.
				string cctv_folder_name = "A" + DateTime.Now.ToString("yyyyMMdd");
				var folderPath = System.IO.Path.Combine(Android.OS.Environment
						.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath
					, "cctv");

				if (!System.IO.Directory.Exists(folderPath))
				{
					System.IO.Directory.CreateDirectory(folderPath);
				}
				
				folderPath = System.IO.Path.Combine(Android.OS.Environment
					.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath
					, "cctv", cctv_folder_name);

				if (!System.IO.Directory.Exists(folderPath))
				{
					System.IO.Directory.CreateDirectory(folderPath);
				}
				
				var filePath = System.IO.Path.Combine(folderPath, fileName);

				// FileMode.Create overwrites any existing file with the same name in that day's
				// folder.
				using (var fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
				{
					// The stream is rewound so the whole stream is copied, even if the caller left
					// the position at the end.
					stream.Position = 0;
					stream.CopyTo(fileStream);
					fileStream.Flush();
				}

				// The scan makes the file visible to media apps; with a null callback, completion
				// is not awaited.
				Android.Media.MediaScannerConnection.ScanFile( Android.App.Application.Context, new string[] {filePath}, null, null);
			});
        }
    }
}
