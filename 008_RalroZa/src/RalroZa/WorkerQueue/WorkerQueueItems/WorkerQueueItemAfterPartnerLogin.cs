using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.IO;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using RalroZa.Models;
using System;
using System.IO;
using System.Text;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	/// <summary>
	/// Base for items that need a fresh partner session first; subclasses put their work in
	/// RunAfterPartnerLogin, which is called exactly once per outcome with null on success or the
	/// failure.
	/// </summary>
	public abstract class WorkerQueueItemAfterPartnerLogin : WorkerQueueItem
	{

		/// <summary>
		/// Children classes should implement functionality here.
		/// </summary>
		public abstract void RunAfterPartnerLogin(Exception exception);

		public override void Run()
		{
			//This is just static information needed for partner login.
			PartnerLoginRequest request = new PartnerLoginRequest()
			{
				DeviceModel = SessionHelper.DeviceID,
				IncludeUrls = true,
				Password = SwitchingConfig.PartnerPassword,
				Username = SwitchingConfig.PartnerUserName,
				Version = SwitchingConfig.PartnerVersion
			};

			PartnerLoginQueueItem nestedWorkerQueueItem = new PartnerLoginQueueItem(request, (exception, response) =>
			{
				// Session fields must be stored before RunAfterPartnerLogin, because subclasses
				// read the sync time and partner token from the session.
				if (exception == null)//We are passing Partner login
				{
					string syncTimeStr = response.Result.SyncTime;
					string syncTimeStrDecoded = DecodeSyncTime(syncTimeStr);
					// Convert.ToInt32 throws on an empty string, which happens when no decrypted
					// byte after the first four is a digit.
					Int32 syncTime = Convert.ToInt32(syncTimeStrDecoded);

					//Add Timedifference and authtoken to playload
					SessionHelper.SetSyncTime(syncTime);

					//Setup session access for easy modification
					SessionHelper.PartnerAuthToken = response.Result.PartnerAuthToken;
					SessionHelper.PartnerId = response.Result.PartnerId;
					SessionHelper.PartnerUrls = response.Result.Urls;
					SessionHelper.VersionNumber = RequestHelper.DeserializeJsonTo<UpdatePromptVersions>(response.Result.UpdatePromptVersions);


					this.RunAfterPartnerLogin(null);
				}
				else if (exception is ServerResponseException)//We're trying to run a company admin login
				{
					// Code 1023 sends the flow through admin login and device creation, after
					// which Run starts partner login again.
					if (((ServerResponseException)exception).Response.Code == ErrorCode.DeviceModelInvalid)
					{
						this.PartnerAdminLogin();
					}
					else
					{
						// Any other server error is handed to the subclass, which reports it
						// through its callback.
						this.RunAfterPartnerLogin(exception);/*This implies we will immediately POP, exit, and Run the next 
															   * item in the WorkerQueueArray to avoid crashing the app.*/
					}
				}
				else//Just pop and run the next item in the WorkerQueueArray to avoid crashing the app.
				{
					this.RunAfterPartnerLogin(exception);
				}
			});
			nestedWorkerQueueItem.Enqueue();
		}

		/// <summary>
		/// The sync time is hex encoded and encrypted with Blowfish (ECB, no padding).
		/// Only the digits after the first four decrypted bytes make up the sync time.
		/// </summary>
		/// <param name="syncTimeResult"></param>
		/// <returns></returns>
		private static string DecodeSyncTime(string syncTimeResult)
		{
			// Use the Bouncy Castle Blowfish implementation
			string algoType = "blowfish";
			// ECB with no padding needs the decoded input to be a whole number of 8-byte Blowfish
			// blocks.
			IBufferedCipher cipher = CipherUtilities.GetCipher(algoType + "/ECB/NoPadding");

			//Convert the key to a byte array
			string keyString = SwitchingConfig.SyncTimeKey;
			byte[] keyDataBytes = System.Text.Encoding.UTF8.GetBytes(keyString);

			// Load the key in the Cipher and set the mode to Decrypt.
			KeyParameter keyParameter = ParameterUtilities.CreateKeyParameter(algoType, keyDataBytes);
			cipher.Init(false, keyParameter);

			// Each pair of hex characters becomes one byte, so "0a1b" decodes to two bytes.
			byte[] decodedHexValueAsBytes = Hex.Decode(syncTimeResult);
			MemoryStream decodedByteStream = new MemoryStream(decodedHexValueAsBytes, false);

			// Decode the cipher with the memory stream
			CipherStream cipherStream = new CipherStream(decodedByteStream, cipher, null);
			BinaryReader binaryReader = new BinaryReader(cipherStream);

			//Read the desired bytes 
			byte[] syncTimePaddedBytes = new byte[decodedHexValueAsBytes.Length];

			int count = 0;
			// One byte is read for every input byte; bytes 0 to 3 and any non-digit are dropped,
			// and the digits are packed from the front.
			for (int i = 0; i != syncTimePaddedBytes.Length; i++)
			{
				byte currByte = binaryReader.ReadByte();
				if (i >= 4 && currByte >= '0' && currByte <= '9')
				{
					syncTimePaddedBytes[count] = currByte;
					count++;
				}
			}

			StringBuilder resultStringBuilder = new StringBuilder();
			// Only the first count bytes are used; the rest of the buffer stays zero.
			for (int i = 0; i < count; i++)
			{
				resultStringBuilder.Append(string.Format("{0}", (char)syncTimePaddedBytes[i]));
			}
			return resultStringBuilder.ToString();
		}

		/// <summary>
		/// We will Only call this function when running in a company admin account
		/// </summary>
		private void PartnerAdminLogin()
		{
			// Uses the same partner credentials as the normal partner login.
			PartnerAdminLoginRequest request = new PartnerAdminLoginRequest()
			{
				Password = SwitchingConfig.PartnerPassword,
				Username = SwitchingConfig.PartnerUserName,
				Version = SwitchingConfig.PartnerVersion
			};

			AuthPartnerAdminLoginQueueItem nestedWorkerQueueItem = new AuthPartnerAdminLoginQueueItem(request, (exception, response) =>
			{
				if (exception == null)
				{
					this.PartnerAdminLoginCallback(response);
				}
				else
				{
					this.RunAfterPartnerLogin(exception);
				}
			});
			nestedWorkerQueueItem.Enqueue();
		}

		/// <summary>
		/// We will Only call this function when running in a company admin account, afterwards we call DeviceCreateDevice
		/// </summary>
		/// <param name="response"></param>
		private void PartnerAdminLoginCallback(PartnerAdminLoginResponse response)
		{
			// The admin token is stored as the partner token; no partner URLs come with this
			// response.
			string syncTimeStr = response.Result.SyncTime;
			string syncTimeStrDecoded = DecodeSyncTime(syncTimeStr);
			Int32 syncTime = Convert.ToInt32(syncTimeStrDecoded);

			//Add Timedifference and authtoken to playload
			SessionHelper.SetSyncTime(syncTime);

			//Setup session access for easy modification
			SessionHelper.PartnerAuthToken = response.Result.PartnerAdminAuthToken;
			SessionHelper.PartnerId = response.Result.PartnerId; //We will not get Urls

			this.DeviceCreateDevice();
		}

		/// <summary>
		/// Creates the device, then runs the partner login again.
		/// </summary>
		private void DeviceCreateDevice()
		{
			DeviceCreateDeviceRequest request = new DeviceCreateDeviceRequest();

			DeviceCreateDeviceQueueItem nestedWorkerQueueItem = new DeviceCreateDeviceQueueItem(request, (exception, response) =>
			{
				if (exception == null)
				{
					this.DeviceCreateDeviceCallback(response);
				}
				else
				{
					this.RunAfterPartnerLogin(exception);
				}
			});
			nestedWorkerQueueItem.Enqueue();
		}

		/// <summary>
		/// Response is of type DeviceCreateDeviceResponse
		/// </summary>
		/// <param name="response"></param>
		private void DeviceCreateDeviceCallback(DeviceCreateDeviceResponse response)
		{
			// Restarts the whole partner login; if the server keeps answering 1023 this chain
			// repeats.
			this.Run();
		}
	}
}
