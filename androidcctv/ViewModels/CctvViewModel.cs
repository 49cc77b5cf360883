/*
 * Opens a TCP connection to a camera server whose host and port were stored in
 * Application.Current.Properties at login, then reads a text stream in which base64-encoded images
 * are separated by four marker strings. Each marker routes the text before it to one of four bound
 * image properties. Commands start the stream, ask it to stop through the stored "CctvConnectBool"
 * value, show a test notification, or end the process. Images longer than 1000 characters are also
 * saved to the gallery and shown as a notification through INotificationService, resolved from
 * DependencyService. When reading ends, Streaming resets the images, restores host and port, and
 * calls TCPconnect again, which opens a new connection only while CctvConnectBool is still true.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Sockets;
using System.Net.Http;
using System.IO;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace androidcctv.ViewModels
{
    public class CctvViewModel : BaseViewModel
    {
        public Command CctvCommand { get; }
        public Command StopCommand { get; }
        public Command NotificationCommand { get; }
        public Command CloseCommand { get; }
        /// <summary>
        /// Counter appended to saved file names so that images saved within the same second get
        /// distinct names; it starts at 0 in the constructor and rises by one per saved image.
        /// </summary>
        public int cnt;

        private bool _wifichecked;
        /// <summary>
        /// When true, TCPconnect connects only if a WiFi connection profile is present; when false,
        /// any connection with internet access is allowed. The constructor sets it to true.
        /// </summary>
        public bool wifichecked
        {
            get => _wifichecked;
            set
            {
                _wifichecked = value;
                OnPropertyChanged(nameof(wifichecked));
            }
        }

        #region //변수
        private string _ipAddress;
        /// <summary>
        /// Server host passed to TcpClient; Streaming also writes the length of the last image text
        /// here and restores the stored host when the stream ends.
        /// </summary>
        public string IpAddress
        {
            get { return _ipAddress; }
            set
            {
                if (_ipAddress != value)
                {
                    _ipAddress = value;
                    OnPropertyChanged(nameof(IpAddress));

                }
            }
        }
        private string _portNumber;
        /// <summary>
        /// Port kept as text and parsed with int.Parse when connecting; Streaming and imagereceive
        /// also write exception messages here.
        /// </summary>
        public string Portnumber
        {
            get { return _portNumber; }
            set
            {
                if (_portNumber != value)
                {
                    _portNumber = value;
                    OnPropertyChanged(nameof(Portnumber));
                }
            }
        }
        /// <summary>
        /// ImageSource2 to ImageSource5 receive the images found before the first to fourth marker
        /// respectively; the equality check skips change notifications when the same instance is
        /// assigned again.
        /// </summary>
        private ImageSource _imageSource2;
        public ImageSource ImageSource2
        {
            get { return _imageSource2; }
            set
            {
                if (_imageSource2 != value)
                {
                    _imageSource2 = value;
                    OnPropertyChanged("ImageSource2");
                }
            }
        }
        private ImageSource _imageSource3;
        public ImageSource ImageSource3
        {
            get { return _imageSource3; }
            set
            {
                if (_imageSource3 != value)
                {
                    _imageSource3 = value;
                    OnPropertyChanged("ImageSource3");
                }
            }
        }
        private ImageSource _imageSource4;
        public ImageSource ImageSource4
        {
            get { return _imageSource4; }
            set
            {
                if (_imageSource4 != value)
                {
                    _imageSource4 = value;
                    OnPropertyChanged("ImageSource4");
                }
            }
        }
        private ImageSource _imageSource5;
        public ImageSource ImageSource5
        {
            get { return _imageSource5; }
            set
            {
                if (_imageSource5 != value)
                {
                    _imageSource5 = value;
                    OnPropertyChanged("ImageSource5");
                }
            }
        }
        #endregion

        /// <summary>
        /// Created by TCPconnect, read by Streaming, and disposed by Streaming when reading ends or
        /// fails.
        /// </summary>
        public TcpClient client;

        public string email;

        /// <summary>
        /// In-memory copy of the stored "CctvConnectBool" string. StopCommand changes only the
        /// stored value, so Streaming notices a stop only when it refreshes this field after a
        /// burst of reads.
        /// </summary>
        public bool CctvConnectBool;

        public CctvViewModel()
        {
            CctvCommand = new Command(OnCctvClicked);
            StopCommand = new Command(OnStopClicked);
            NotificationCommand = new Command(OnNotificationClicked);
            CloseCommand = new Command(OnCloseClicked);
            wifichecked = true;
            // Only "email" is checked, while "ip" and "port" are read directly, so all three keys
            // must have been written together, as the login view model does.
            if (Application.Current.Properties.ContainsKey("email"))
            {
                email = Application.Current.Properties["email"].ToString();
                IpAddress = Application.Current.Properties["ip"].ToString();
                Portnumber = Application.Current.Properties["port"].ToString();
            }
            else
            {
                // Without stored login data, navigation to the login route is queued onto the main
                // thread instead of being awaited inside the constructor.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Shell.Current.GoToAsync("//LoginPage");
                });
            }
            cnt = 0;
        }
        /// <summary>
        /// Loads the whole response body into memory and wraps it in a MemoryStream positioned at
        /// the start. The HttpClient is disposed, and the caller owns the returned stream. A
        /// non-success status makes GetByteArrayAsync throw.
        /// </summary>
        public async Task<MemoryStream> DownloadImage(string imageUrl)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                byte[] imageData = await httpClient.GetByteArrayAsync(imageUrl);
                MemoryStream memoryStream = new MemoryStream(imageData);
                return memoryStream;
            }
        }

        /// <summary>
        /// Clears the flag both in memory and in storage, then kills the current process, so
        /// nothing after Kill runs.
        /// </summary>
        private void OnCloseClicked(object obj)
        {
            CctvConnectBool = false;
            Application.Current.Properties["CctvConnectBool"] = "false";
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }


        /// <summary>
        /// Downloads a fixed sample image and passes it to the notification service. Download or
        /// notification errors are shown in an alert.
        /// </summary>
        private async void OnNotificationClicked(object obj)
        {
            string imageUrl = "https://images.example/sample/007.jpg"; // 이미지 URL을 입력하세요
            try
            {
                MemoryStream imageStream = await DownloadImage(imageUrl);
                await DependencyService.Get<INotificationService>().ShowNotification(
                        "Notification Title Test",
                        "Notification Message Test",
                        imageStream
                    );
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK");
            }
        }

        /// <summary>
        /// Streaming reads this stored value after each burst of reads, so the stop takes effect
        /// once the current inner read loop ends.
        /// </summary>
        private void OnStopClicked(object obj)
        {
            Application.Current.Properties["CctvConnectBool"] = "false";
        }

        private void OnCctvClicked(object obj)
        {
            // The flag must be true before TCPconnect runs, because TCPconnect opens a socket only
            // while it is set.
            CctvConnectBool = true;
            Application.Current.Properties["CctvConnectBool"] = "true";
            TCPconnect();
        }
        /// <summary>
        /// Returns false only when the port parse or the connection throws. It returns true when a
        /// connection starts, and also when nothing is attempted. For example, with wifichecked
        /// true on a cellular-only link, it does nothing and returns true.
        /// </summary>
        bool TCPconnect()
        {
            String ip = IpAddress;
            var current = Connectivity.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi) || wifichecked == false)
                {
                    if (CctvConnectBool)
                    {
                        try
                        {
                            // The constructor resolves the host and connects synchronously. A
                            // non-numeric port makes int.Parse throw a FormatException, which the
                            // catch below handles.
                            client = new TcpClient(ip, int.Parse(Portnumber));

                            // Streaming runs on the thread pool and is not awaited, so TCPconnect
                            // returns right after the connection opens.
                            Task.Run(() => Streaming());
                        }
                        catch (Exception e)
                        {
                            // Alerts are marshalled to the main thread because this method is also
                            // called from the Streaming background task.
                            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK"));
                            return false;
                        }
                    }
                    else
                    {
                        // With the flag cleared, this method only restores the displayed host and
                        // port from storage; Streaming takes this path after a stop.
                        IpAddress = Application.Current.Properties["ip"].ToString();
                        Portnumber = Application.Current.Properties["port"].ToString();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Declared async void, so errors cannot reach a caller; the catch at the bottom disposes
        /// the client and shows an alert.
        /// </summary>
        async void Streaming()
        {
            try
            {
                NetworkStream nwStream = client.GetStream();
                String receivedData = "";
                string receivedData2 = "";
                // The images arrive as base64 text, so each marker is encoded in base64 as well
                // and can be searched for directly in the accumulated string.
                string headerString = Convert.ToBase64String(Encoding.UTF8.GetBytes("efig1"));
                string headerString2 = Convert.ToBase64String(Encoding.UTF8.GetBytes("efig2"));
                string headerString3 = Convert.ToBase64String(Encoding.UTF8.GetBytes("efig3"));
                string headerString4 = Convert.ToBase64String(Encoding.UTF8.GetBytes("efig4"));

                byte[] RecvByte = new byte[4096]; // Adjust buffer size to match the server's sending chunk size

                IpAddress = headerString;

                int headerIndex = 0;

                // Captured once before the loops and never updated, so the one-second test below
                // compares against the moment streaming started.
                DateTime chk =  DateTime.Now;
                
                while (client.Connected)
                {

                    receivedData2 = "";

                    int bytesRead = 0;
                    // ReadAsync returns 0 when the server closes the connection, which ends this
                    // loop with bytesRead 0 and then breaks the outer loop.
                    while ((bytesRead = await nwStream.ReadAsync(RecvByte, 0, RecvByte.Length)) > 0)
                    {   
                        // receivedData keeps growing across reads and across outer passes until a
                        // marker cuts it; each chunk is decoded separately, which works for the
                        // ASCII text of base64.
                        receivedData += Encoding.UTF8.GetString(RecvByte, 0, bytesRead);

                        // All four indices are taken from the whole buffer, but each read handles
                        // only the first matching marker in the order 1 to 4. For example, with
                        // "AB" + marker1 + "CD" + marker2 buffered, this read handles marker1, and
                        // the next read finds marker2 at index 2 of the remaining text.
                        headerIndex = receivedData.IndexOf(headerString);
                        int headerIndex2 = receivedData.IndexOf(headerString2);
                        int headerIndex3 = receivedData.IndexOf(headerString3);
                        int headerIndex4 = receivedData.IndexOf(headerString4);
                        if (headerIndex > 0)
                        {
                            // Splits the buffer at the marker. With "QUJD" + marker1 + "RA",
                            // receivedData2 becomes "QUJD" and receivedData keeps "RA" for the
                            // next image.
                            receivedData2 = receivedData.Substring(0, headerIndex);
                            receivedData = receivedData.Substring(headerIndex + headerString.Length, receivedData.Length - headerIndex - headerString.Length);
                            // Saves the image and raises a notification before it is displayed;
                            // imagereceive ignores text of 1000 characters or fewer.
                            await imagereceive(receivedData2);

                            try
                            {
                                // FromBase64String throws a FormatException on invalid text; the
                                // message is written to Portnumber and the image property keeps
                                // its previous value.
                                byte[] frame = Convert.FromBase64String(receivedData2);
                                // The lambda captures the decoded array, so every reload of the
                                // image gets a fresh stream over the same bytes.
                                ImageSource2 = ImageSource.FromStream(() => new MemoryStream(frame));
                            }
                            catch(Exception e)
                            {
                                Portnumber = e.Message;
                            }

                            await Task.Delay(10);
                        }
                        else if (headerIndex2 > 0)
                        {
                            receivedData2 = receivedData.Substring(0, headerIndex2);
                            receivedData = receivedData.Substring(headerIndex2 + headerString2.Length, receivedData.Length - headerIndex2 - headerString2.Length);

                            await imagereceive(receivedData2);
                            try
                            {
                                byte[] frame = Convert.FromBase64String(receivedData2);
                                ImageSource3 = ImageSource.FromStream(() => new MemoryStream(frame));
                            }
                            catch (Exception e)
                            {
                                Portnumber = e.Message;
                            }

                            await Task.Delay(10);
                        }
                        else if (headerIndex3 > 0)
                        {
                            receivedData2 = receivedData.Substring(0, headerIndex3);
                            receivedData = receivedData.Substring(headerIndex3 + headerString3.Length, receivedData.Length - headerIndex3 - headerString3.Length);

                            await imagereceive(receivedData2);
                            try
                            {
                                byte[] frame = Convert.FromBase64String(receivedData2);
                                ImageSource4 = ImageSource.FromStream(() => new MemoryStream(frame));
                            }
                            catch (Exception e)
                            {
                                Portnumber = e.Message;
                            }

                            await Task.Delay(10);
                        }
                        else if (headerIndex4 > 0)
                        {
                            receivedData2 = receivedData.Substring(0, headerIndex4);
                            receivedData = receivedData.Substring(headerIndex4 + headerString4.Length, receivedData.Length - headerIndex4 - headerString4.Length);

                            await imagereceive(receivedData2);
                            try
                            {
                                byte[] frame = Convert.FromBase64String(receivedData2);
                                ImageSource5 = ImageSource.FromStream(() => new MemoryStream(frame));
                            }
                            catch (Exception e)
                            {
                                Portnumber = e.Message;
                            }

                            await Task.Delay(10);
                        }
                        else if(receivedData.Length > 1300000)
                        {
                            // No marker and over 1,300,000 buffered characters ends this burst of
                            // reads; the buffer itself is not cleared.
                            break;
                        }
                        else if( chk.AddSeconds(1) < DateTime.Now)
                        {
                            // No marker found more than one second after streaming began ends this
                            // burst; because chk is never reset, this holds for every later read
                            // without a marker.
                            break;
                        }
                    }
                    // Shows the length of the last image text in this burst, or 0 if no marker was
                    // found.
                    IpAddress = receivedData2.Length.ToString();
                    // Continues only while the flag is set and the last read returned data. It
                    // refreshes the flag from storage, so a stop ends the loop on the next pass. A
                    // stored value other than "true" or "false" makes Convert.ToBoolean throw into
                    // the catch below.
                    if (CctvConnectBool && bytesRead > 0) CctvConnectBool = Convert.ToBoolean(Application.Current.Properties["CctvConnectBool"].ToString());
                    else break;
                }
                nwStream.Dispose();
                client.Dispose();
                // All four image properties are reset to the same placeholder URI once the
                // connection ends.
                ImageSource2 = ImageSource.FromUri(new System.Uri("https://images.example/sample/007.jpg"));
                ImageSource3 = ImageSource.FromUri(new System.Uri("https://images.example/sample/007.jpg"));
                ImageSource4 = ImageSource.FromUri(new System.Uri("https://images.example/sample/007.jpg"));
                ImageSource5 = ImageSource.FromUri(new System.Uri("https://images.example/sample/007.jpg"));
                IpAddress = Application.Current.Properties["ip"].ToString();
                Portnumber = Application.Current.Properties["port"].ToString();
                // Reconnects if the flag is still true, for example when the server closed the
                // connection, and starts a new Streaming task. After a stop, it only restores host
                // and port.
                TCPconnect();
            }
            catch (Exception e)
            {
                // This error path does not reconnect; the stream stays stopped until CctvCommand
                // runs again.
                client.Dispose();
                Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK"));
            }
        }
        /// <summary>
        /// Acts only on text longer than 1000 characters. The file name uses the hour, minute and
        /// second plus the counter; at 14:05:09 with cnt 3 it is "a14_05_09_3.jpg". A failed save
        /// does not stop the notification, and a separate stream is decoded for each call.
        /// </summary>
        private async Task imagereceive(String receivedData2)
        {
            try
            {
                if (receivedData2.Length > 1000)
                {
                    string filenameT = System.DateTime.Now.ToString("HH_mm_ss");
                    string filename = $"a{filenameT}_{cnt}.jpg";
                    cnt++;

                    try
                    {
                        await DependencyService.Get<INotificationService>().SaveToGallery(new MemoryStream(Convert.FromBase64String(receivedData2)), filename);

                    }
                    catch (Exception ex)
                    {
                        Portnumber = ex.Message;
                    }

                    // Short pauses around the notification call.
                    await Task.Delay(30);
                    await DependencyService.Get<INotificationService>().ShowNotification(
                                "CCTV SENSED MOVING",
                                "ENEMY AT THE HOUSE",
                                new MemoryStream(Convert.FromBase64String(receivedData2))
                            );
                    await Task.Delay(30);
                }
            }
            catch(Exception ex)
            {
                // Catches decode or notification errors outside the inner save block and writes
                // the message to Portnumber.
                Portnumber = ex.Message;
            }
        }
        /// <summary>
        /// DependencyService.Get returns the registered implementation on each call; both methods
        /// receive a MemoryStream holding decoded image bytes.
        /// </summary>
        public interface INotificationService
        {
            Task ShowNotification(string title, string message, MemoryStream imageSourceString);
            Task SaveToGallery(MemoryStream stream, string fileName);
        }
    }
}
