/*
 * Runs a form page where an installer enters a device MAC, by typing, by barcode scan or from a
 * Bluetooth page, together with a name, a plate (txtMark) and a client, and posts the record to a
 * server. Three keys in Application.Current.Properties hold all the state that outlives the page:
 * "names" and "clients" are pipe-delimited histories, and "data_send" is a JSON queue of unsent
 * records. BtnSend_Clicked validates the form, appends to both histories, queues the new record
 * and then posts every queued record. Failures stay in the queue for the next send.
 * addAutoComplete rebuilds the suggestion lists from the histories after each send and after the
 * history is cleared.
 */
using dotMorten.Xamarin.Forms;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using navtaginstallv2.Helpers;
using navtaginstallv2.Models;
using System.Net.Http;
using Newtonsoft.Json;
using Acr.UserDialogs;
using System.Drawing;
using navtaginstallv2.Bluetooth;
using System.Resources;
using Plugin.Multilingual;
using System.Globalization;
using Rg.Plugins.Popup.Services;
using XF.Material.Forms.UI;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace navtaginstallv2
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        HttpClient client;
        Utils utils;
        /// <summary>
        /// The working copy of the "data_send" queue. It is reloaded from storage on each send and
        /// is null until the first send.
        /// </summary>
        List<DataSend> listMacs;
        /// <summary>
        /// Records rejected during the current send. It is recreated at the start of every
        /// BtnSend_Clicked.
        /// </summary>
        List<DataSend> listMacsTempError;
        /// <summary>
        /// Records accepted during the current send. Its count is the number shown in the success
        /// toast.
        /// </summary>
        List<DataSend> listMacsTempCorrect;
        static readonly System.Drawing.Color GreenColor = System.Drawing.Color.FromArgb(9, 153, 93);

        /// <summary>
        /// Deduplicated suggestions for txtNames, read from the "names" history by addAutoComplete.
        /// </summary>
        List<string> names = new List<string>();
        List<string> clients = new List<string>();

        /// <summary>
        /// The ResourceManager is built on first use, so the page pays nothing for it until a
        /// string is looked up.
        /// </summary>
        static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(MultilingualSample.Droid.Helpers.TranslateExtension).Assembly));
        /// <summary>
        /// The culture is captured when the page is constructed, so a language switch afterwards
        /// does not change this page's messages.
        /// </summary>
        private CultureInfo ci = CrossMultilingual.Current.CurrentCultureInfo;
        private const string ResourceId = "navtaginstallv2.AppResources";
        public MainPage()
        {

            init();
        }

        /// <summary>
        /// init must run before the MAC is assigned, because InitializeComponent inside it creates
        /// txtMac.
        /// </summary>
        public MainPage(string mac)
        {
            init();
            txtMac.Text = mac;
        }

        private void init()
        {
            InitializeComponent();
            utils = new Utils();
            client = new HttpClient();

            // Forces the plate field to upper case as it is typed.
            txtMark.TextChanged += (sender, args) =>
            {
                ((MaterialTextField)sender).Text = ((MaterialTextField)sender).Text.ToUpper();
            };

            addAutoComplete();
            
        }

        /// <summary>
        /// Rebuilds both suggestion lists from scratch and enables each "more" button only when its
        /// list has entries. Because the histories end with "|", the last split piece is empty and
        /// is skipped. Duplicates are dropped here, not when the histories are written. Stored
        /// "Ann|Bob|Ann|" yields ["Ann", "Bob"].
        /// </summary>
        public void addAutoComplete()
        {
            names = new List<string>();
            clients = new List<string>();

            if(Application.Current.Properties.ContainsKey("names") && !string.IsNullOrEmpty(Application.Current.Properties["names"].ToString()))
            {
                foreach (string name in Application.Current.Properties["names"].ToString().Split('|'))
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }
                }
            }
            if (Application.Current.Properties.ContainsKey("clients") && !string.IsNullOrEmpty(Application.Current.Properties["clients"].ToString()))
            {
                foreach (string client in Application.Current.Properties["clients"].ToString().Split('|'))
                {
                    if (!string.IsNullOrEmpty(client))
                    {
                        if (!clients.Contains(client))
                        {
                            clients.Add(client);
                        }
                    }
                }
            }

            // An empty history disables the button, so BtnMoreNames_Clicked never opens an empty
            // list.
            if(names.Count <= 0)
            {
                btnMoreNames.IsEnabled = false;
            }
            else
            {
                btnMoreNames.IsEnabled = true;
            }

            if (clients.Count <= 0)
            {
                btnMoreClients.IsEnabled = false;
            }
            else
            {
                btnMoreClients.IsEnabled = true;
            }
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PushAsync(new PopupInfo());
        }

        /// <summary>
        /// Clears both histories and the unsent queue, so records that have not been delivered are
        /// discarded too. The suggestions are then rebuilt, which disables both "more" buttons.
        /// </summary>
        private async void ToolbarItem_Clicked_1(object sender, EventArgs e)
        {
            Application.Current.Properties["data_send"] = "";
            await Application.Current.SavePropertiesAsync();
            Application.Current.Properties["names"] = "";
            await Application.Current.SavePropertiesAsync();
            Application.Current.Properties["clients"] = "";
            await Application.Current.SavePropertiesAsync();
            addAutoComplete();
            var configToast = new ToastConfig(resmgr.Value.GetString("DeleteHistory", ci));
            configToast.SetDuration(3000);
            configToast.SetBackgroundColor(GreenColor);
            UserDialogs.Instance.Toast(configToast);
        }

        /// <summary>
        /// Opens the scanner only when camera permission is granted, either already or after
        /// asking. If the user refuses, nothing further happens.
        /// </summary>
        private async void BtnBarcode_Clicked(object sender, EventArgs e)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            if (status != PermissionStatus.Granted)
            {
                // The platform asks for a rationale only after an earlier refusal; the alert then
                // explains the request before the system prompt appears.
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                {
                    await DisplayAlert("Need Camera", "Need camera permission", "OK");
                }

                status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                if (status == PermissionStatus.Granted)
                {
                    var scan = new ZXingScannerPage();
                    await Navigation.PushAsync(scan);
                    // The handler is attached after the scanner page is pushed and is called once
                    // per decoded code.
                    scan.OnScanResult += (result) =>
                    {
                        // Stop scanning
                        scan.IsScanning = false;
                        // The result callback may arrive off the UI thread, so the pop and the
                        // text update are marshalled onto it. Colons are stripped, so a scanned
                        // "AA:BB:CC:DD:EE:FF" becomes the 12-character "AABBCCDDEEFF".
                        Device.BeginInvokeOnMainThread(async () => 
                        {
                            await Navigation.PopAsync();
                            txtMac.Text = result.Text.Replace(":", "");
                        });
                    };
                }
                else if (status != PermissionStatus.Unknown)
                {
                }
            }
            else
            {
                var scan = new ZXingScannerPage();
                await Navigation.PushAsync(scan);
                scan.OnScanResult += (result) =>
                {
                    // Stop scanning
                    scan.IsScanning = false;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopAsync();
                        txtMac.Text = result.Text.Replace(":", "");
                    });
                };
            }
        }

        private async void BtnBluettoth_Clicked(object sender, EventArgs e)
        {
            BluetoothView page = new BluetoothView();
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Sends the form and any earlier failed records in one pass. Any exception, for example
        /// from the network call, lands in the catch. At that point storage still holds every
        /// record not yet accepted, because each success is removed from the queue as it happens.
        /// </summary>
        private async void BtnSend_Clicked(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(resmgr.Value.GetString("Loading", ci));
                listMacsTempError = new List<DataSend>();
                listMacsTempCorrect = new List<DataSend>();
                if (ValidateForm())
                {
                    // The keys are the field names the server receives and must match the DataSend
                    // property names, because the record is later rebuilt from this dictionary.
                    var values = new Dictionary<string, string>
                    {
                        { "mac", txtMac.Text},
                        { "monteur", txtNames.Text},
                        { "kennzeichen", txtMark.Text},
                        { "mandantenname", txtClient.Text},
                        { "bemerkungen", !string.IsNullOrEmpty(txtRemarks.Text) ? txtRemarks.Text : ""}, // optional
                        { "zeit", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss").Replace(".","/")},
                        { "Latitude", ""},
                        { "Longitude", ""}
                    };

                    if (Application.Current.Properties.ContainsKey("names"))
                    {
                        if (!string.IsNullOrEmpty(Application.Current.Properties["names"].ToString()))
                        {
                            // The name is appended even when it is already in the history;
                            // addAutoComplete removes the duplicates when it reads the history.
                            Application.Current.Properties["names"] = Application.Current.Properties["names"].ToString() + txtNames.Text + "|";
                            await Application.Current.SavePropertiesAsync();
                        }
                        else
                        {
                            Application.Current.Properties["names"] = txtNames.Text + "|";
                            await Application.Current.SavePropertiesAsync();
                        }
                    }
                    else
                    {
                        Application.Current.Properties["names"] = txtNames.Text + "|";
                        await Application.Current.SavePropertiesAsync();
                    }

                    if (Application.Current.Properties.ContainsKey("clients"))
                    {
                        if (!string.IsNullOrEmpty(Application.Current.Properties["clients"].ToString()))
                        {
                            Application.Current.Properties["clients"] = Application.Current.Properties["clients"].ToString() + txtClient.Text + "|";
                            await Application.Current.SavePropertiesAsync();
                        }
                        else
                        {
                            Application.Current.Properties["clients"] = txtClient.Text + "|";
                            await Application.Current.SavePropertiesAsync();
                        }
                    }
                    else
                    {
                        Application.Current.Properties["clients"] = txtClient.Text + "|";
                        await Application.Current.SavePropertiesAsync();
                    }

                    listMacs = new List<DataSend>();

                    if (Application.Current.Properties.ContainsKey("data_send"))
                    {
                        if (!string.IsNullOrEmpty(Application.Current.Properties["data_send"].ToString()))
                        {
                            listMacs = JsonConvert.DeserializeObject<List<DataSend>>(Application.Current.Properties["data_send"].ToString());
                        }
                    }

                    // This matches by substring, so a stored record whose MAC contains the entered
                    // text is dropped and replaced by the new one. Resending the same MAC
                    // therefore keeps only the latest record.
                    listMacs.RemoveAll(m => m.mac.Contains(txtMac.Text));

                    // Going through JSON turns the dictionary into a DataSend by matching keys to
                    // property names.
                    string json = JsonConvert.SerializeObject(values);
                    listMacs.Add(JsonConvert.DeserializeObject<DataSend>(json));
                    // The new record is stored before any network call, so it survives a crash or
                    // failure during sending.
                    Application.Current.Properties["data_send"] = JsonConvert.SerializeObject(listMacs);
                    await Application.Current.SavePropertiesAsync();

                    if (listMacs != null && listMacs.Count > 0)
                    {
                        foreach (var dto in listMacs)
                        {
                            // Each queued record is posted with the same field set as the form,
                            // and its original "zeit" is kept rather than the current time.
                            var valuesLocal = new Dictionary<string, string>
                            {
                                { "mac", dto.mac},
                                { "monteur", dto.monteur},
                                { "kennzeichen", dto.kennzeichen},
                                { "mandantenname", dto.mandantenname},
                                { "bemerkungen", !string.IsNullOrEmpty(dto.bemerkungen) ? dto.bemerkungen : ""}, // optional
                                { "zeit", dto.zeit},
                                { "Latitude", ""},
                                { "Longitude", ""}
                            };

                            // A reply counts as failed only if its body contains "Error"; any
                            // other reply, whatever its HTTP status, counts as accepted.
                            if ((await SendDataToServer(valuesLocal)).Contains("Error"))
                            {
                                listMacsTempError.Add(dto);
                            }
                            else
                            {
                                listMacsTempCorrect.Add(dto);
                                // An accepted record leaves the stored queue at once, so a later failure
                                // in this send cannot post it twice.
                                Application.Current.Properties["data_send"] = JsonConvert.SerializeObject(listMacs.FindAll(m => !listMacsTempCorrect.Contains(m)));
                                await Application.Current.SavePropertiesAsync();
                            }
                        }

                        // If anything failed, the stored queue is replaced by exactly the failed
                        // records and the form is left filled for another try. If nothing failed,
                        // the queue is emptied and the form is cleared.
                        if (listMacsTempError.Count > 0)
                        {
                            Application.Current.Properties["data_send"] = JsonConvert.SerializeObject(listMacsTempError);
                            await Application.Current.SavePropertiesAsync();
                            utils.showToastError();
                        }
                        else
                        {
                            Application.Current.Properties["data_send"] = "";
                            await Application.Current.SavePropertiesAsync();
                            // The count includes earlier queued records sent in this pass, not
                            // only the one just entered.
                            utils.showToastSuccess(listMacsTempCorrect.Count);
                            clearData();
                        }
                    }
                }
                
                // This also runs when validation fails, and then simply reloads the unchanged
                // histories.
                addAutoComplete();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                utils.showToastError(ex.Message);
            }
        }

        /// <summary>
        /// The name and client are left filled in for the next device; only the MAC, plate and
        /// remarks are cleared.
        /// </summary>
        private void clearData()
        {
            txtMac.Text = "";
            txtMark.Text = "";
            txtRemarks.Text = "";
        }

        /// <summary>
        /// The endpoint comes from the NAVTAG_SERVER environment variable, falling back to a
        /// built-in address. The body is returned whatever the status code, and the caller judges
        /// success from it.
        /// </summary>
        private async Task<string> SendDataToServer(Dictionary<string, string> values)
        {
            var content = new FormUrlEncodedContent(values);
            var response = await client.PostAsync(Environment.GetEnvironmentVariable("NAVTAG_SERVER") ?? "https://sandbox.restricted.api.example/kga.NavTagInstall/", content);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Every field is checked even after one fails, so all error labels are updated in a single
        /// pass. An exception is only logged and returns the flag as far as it got.
        /// </summary>
        private Boolean ValidateForm()
        {
            Boolean flag = true;
            try
            {
                // Accepts 12 to 17 characters, which covers both a bare 12-character MAC and the
                // 17-character colon-separated form.
                if (string.IsNullOrEmpty(txtMac.Text) || string.IsNullOrWhiteSpace(txtMac.Text) || (txtMac.Text.Length < 12 || txtMac.Text.Length > 17))
                {
                    ErrorMac.Text = resmgr.Value.GetString("CheckMac", ci);
                    flag = false;
                }
                else
                {
                    ErrorMac.Text = "";
                }

                // Names, plates and client names each need at least 2 characters; there is no
                // upper limit.
                if (string.IsNullOrEmpty(txtNames.Text) || string.IsNullOrWhiteSpace(txtNames.Text) || (txtNames.Text.Length < 2))
                {
                    ErrorNames.Text = resmgr.Value.GetString("CheckName", ci);
                    flag = false;
                }
                else
                {
                    ErrorNames.Text = "";
                }

                if (string.IsNullOrEmpty(txtMark.Text) || string.IsNullOrWhiteSpace(txtMark.Text) || (txtMark.Text.Length < 2))
                {
                    ErrorMark.Text = resmgr.Value.GetString("CheckLicense", ci);
                    flag = false;
                }
                else
                {
                    ErrorMark.Text = "";
                }

                if (string.IsNullOrEmpty(txtClient.Text) || string.IsNullOrWhiteSpace(txtClient.Text) || (txtClient.Text.Length < 2))
                {
                    ErrorClient.Text = resmgr.Value.GetString("CheckClientName", ci);
                    flag = false;
                }
                else
                {
                    ErrorClient.Text = "";
                }
            }
            catch (Exception e)
            {
                Console.Write(e.Message);
            }

            return flag;
        }

        /// <summary>
        /// The full unfiltered history is offered on every keystroke; the box receives no narrowed
        /// list.
        /// </summary>
        private void TxtNames_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            txtNames.ItemsSource = names;
        }

        private void TxtClient_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            txtClient.ItemsSource = clients;
        }

        /// <summary>
        /// Focusing the box after setting the source lets the suggestion list open without the user
        /// typing.
        /// </summary>
        private void BtnMoreNames_Clicked(object sender, EventArgs e)
        {
            txtNames.ItemsSource = names;
            txtNames.Focus();
        }

        /// <summary>
        /// This mirrors BtnMoreNames_Clicked for the client history. The button is disabled when
        /// that history is empty.
        /// </summary>
        private void BtnMoreClients_Clicked(object sender, EventArgs e)
        {
            txtClient.ItemsSource = clients;
            txtClient.Focus();
        }
    }
}
