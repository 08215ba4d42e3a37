/*
 * Runs the company selection flow. It first checks that the server reports a version, then builds
 * a picker that loads companies from the server API using the given credentials. It shows the
 * picker modally and, on OK, passes the chosen company, database and server names to the company
 * manager. When the manager reports that the session must be re-established, it calls LogOut on
 * the shared connection.
 */
using CylaLia.Connection;
using CylaLia.Controls.Datasources;
using CylaLia.Controls.Forms;
using CylaLia.WebAPI.Model.UI.AppDescription;
using CylaLia.Tools.CF;
using CylaLia.Tools.Common.Tools;
using OpenNETCF.IoC;
using Renvaren.Controls.MessageBox;
using System;

namespace CylaLia.Controls.Tools
{
    public class CompanyTools
    {
        /// <summary>
        /// Each 56-pixel row shows the server name and version on top, with the company name and
        /// database name below. DatabaseName is both the value field and the data source key.
        /// LoadData is called here, before the dialog is shown.
        /// </summary>
        private CTComboPicker PreparingForm(string userNameWMS, string passwordWMS)
        {
            CTComboPicker ctRDPicker = new CTComboPicker("Select Company");
            ctRDPicker.DisableDeactive = true;
            ctRDPicker.CTList = new CTList();
            ctRDPicker.CTList.RowHeight = 56;
            ctRDPicker.CTList.Columns = new DisplayColumn[]
            {
                new DisplayColumn(){Alias="ServerName",ColumnType=DisplayColumnType.STRING_LABEL,Visible=true, FontSize=9, Bounds="0,0,115,20",},
                new DisplayColumn(){Alias="Version",ColumnType=DisplayColumnType.STRING_LABEL,Visible=true, Bounds="125,0,-1,15", ContentAlignment = 1},
                new DisplayColumn(){Alias="CompanyName",ColumnType=DisplayColumnType.STRING_LABEL,Visible=true, FontSize=9, Bounds="0,17,240,20",},
                new DisplayColumn(){Alias="DatabaseName",ColumnType=DisplayColumnType.STRING_LABEL,Visible=true, Bounds="0,34,240,20",},
            };
            ctRDPicker.CTList.InitUI();
            ctRDPicker.CTList.ValueField = "DatabaseName";
            // Null credentials become empty strings, and both are URL-escaped before they go into
            // the query string.
            ctRDPicker.CTList.DataConnector = new RemoteDataSource(string.Format("api/CompanyList?userNameWMS={0}&passwordWMS={1}", Uri.EscapeDataString(userNameWMS ?? string.Empty), Uri.EscapeDataString(passwordWMS ?? string.Empty)), new string[] { "CompanyName", "Version", "DatabaseName", "ServerName" }, new string[] { }, "DatabaseName");
            ctRDPicker.CTList.LoadData();
            return ctRDPicker;
        }

        /// <summary>
        /// A null or empty ServerVersion counts as a connection failure: a translated error message
        /// is shown and the flow stops before the picker is built.
        /// </summary>
        private bool CheckConnectionServer()
        {
            var conn = RootWorkItem.Items.GetOrCreate<ServerConnection>("Connection");
            var serverInfo = conn.GetServerInfo();

            if (string.IsNullOrEmpty(serverInfo.ServerVersion))
            {
                MessageBoxEx.Show(Translator.CurrentTranslator.Translate("Connection server error"));
                return false;
            }
            return true;
        }

        public void ShowSelectionCompanyForm(string userNameWMS, string passwordWMS)
        {
            if (!CheckConnectionServer())
                return;

            var ctRDPicker = PreparingForm(userNameWMS, passwordWMS);
            if (ctRDPicker.FormComboPickerList.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var needSessionRelogin = false;
                CompanyManager.Manager.SetCompany(ctRDPicker.ResultColumn["CompanyName"], ctRDPicker.ResultColumn["DatabaseName"], ctRDPicker.ResultColumn["ServerName"], out needSessionRelogin);
                if (needSessionRelogin)
                {
                    // This is the same connection object that CheckConnectionServer used, looked
                    // up under the "Connection" key.
                    var conn = RootWorkItem.Items.GetOrCreate<ServerConnection>("Connection");
                    var logOutResult = conn.LogOut();
                }
            }
        }
    }
}
