/*
 * Sends one local file per call to a folder on the SFTP server named in clsSOLRIVIOGlobal, reusing
 * one SftpClient across calls. It connects only when there is no client or the client has dropped,
 * and then updates the global connected flag and time. When IsSftpDiscFocefully is 1 it
 * disconnects after each upload, so the next call connects again. It returns true on success and
 * false after logging the error to log type 5.
 */
using System;
using System.IO;
using Renci.SshNet;
using CalbeRa._5Service.BL;

namespace CalbeRa._5Service.Helper
{
    /// <summary>
    /// Uploads violation images to the gateway's SFTP server. The connection is kept between calls
    /// and opened again when it has dropped.
    /// </summary>
    public class NeonSftp
    {
        /// <summary>
        /// Created on first use and replaced, after disposal, whenever it is found disconnected.
        /// </summary>
        private SftpClient client;

        public bool UploadFile(string localFile, string remoteFolder)
        {
            try
            {
                if (client == null || !client.IsConnected)
                {
                    client?.Dispose();
                    client = new SftpClient(clsSOLRIVIOGlobal.SftpAddress, clsSOLRIVIOGlobal.PortNo, clsSOLRIVIOGlobal.SftpUserName, clsSOLRIVIOGlobal.SftpPwd);
                    client.Connect();
                    clsSOLRIVIOGlobal.IsSftpConnected = true;
                    clsSOLRIVIOGlobal.SftpConnectedTime = DateTime.Now;
                }

                using (FileStream stream = File.OpenRead(localFile))
                {
                    // The remote name is the folder, a slash and the local file name, so a.jpg
                    // sent to folder in becomes in/a.jpg; the true argument lets an existing file
                    // of that name be overwritten.
                    client.UploadFile(stream, remoteFolder + "/" + Path.GetFileName(localFile), true);
                }

                if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                {
                    client.Disconnect();
                    clsSOLRIVIOGlobal.IsSftpConnected = false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // The flag is set from the client's real state, since the failure may come before
                // or after connecting.
                clsSOLRIVIOGlobal.IsSftpConnected = client != null && client.IsConnected;
                Common.WriteLog("UploadFile(" + localFile + ") " + ex.Message, false, 5);
                return false;
            }
        }
    }
}
