/*
 * Builds two static parcel lists. Local parcels come from the .json file names in a Data/Plots
 * folder beside the application data path. Online parcels are fetched with the session token, and
 * only when connected. Both lists are cleared and refilled in place, so references taken from the
 * accessors see the new contents.
 */
using Cysharp.Threading.Tasks;
using BrivaTec.MisaRia.Common.Lms;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BrivaTec.MisaRia.ScenarioEditor
{
	public static class ParcelManager
	{
		#region Parameters

		private static string _directoryPath = "Data/Plots/";
		private static string _fileExtension = ".json";

		#endregion

		#region Accessors

		public static List<Parcel> LocalParcels { get => _localParcels; }
		public static List<Parcel> OnlineParcels { get => _onlineParcels; }

		private static List<Parcel> _localParcels = new List<Parcel>();
		private static List<Parcel> _onlineParcels = new List<Parcel>();

		#endregion

		#region Public methods

		public static async UniTask ReadParcels()
		{
			ReadLocalParcels();

			if (CurrentSession.IsConnected())
			{
				await ReadOnlineParcels();
			}
		}

		#endregion

		#region Private methods

		private static void ReadLocalParcels()
		{
			_localParcels.Clear();

			string[] filePaths = Directory.GetFiles(GetFullDirectoryPath());

			// Ids count only accepted files, in the order Directory.GetFiles returns them: a.json,
			// notes.txt and b.json give a the id 0 and b the id 1.
			int increment = 0;

			for (var i = 0; i < filePaths.Length; i++)
			{
				string filePath = filePaths[i];

				// The comparison is exact, so a file ending in .JSON is skipped.
				if (Path.GetExtension(filePath) != _fileExtension)
				{
					continue;
				}

				Parcel parcel = new Parcel
				{
					Id = increment,
					Name = Path.GetFileNameWithoutExtension(filePath),
				};

				increment++;

				_localParcels.Add(parcel);
			}
		}

		private static async UniTask ReadOnlineParcels()
		{
			_onlineParcels.Clear();

			List<Parcel> onlineParcels = await ParcelRequester.GetParcelList(CurrentSession.Token);

			for (var i = 0; i < onlineParcels.Count; i++)
			{
				_onlineParcels.Add(onlineParcels[i]);
			}
		}

		public static string GetFullDirectoryPath()
		{
			string filePath = Application.dataPath;
			// The folder is resolved against the parent of Application.dataPath and created when
			// missing, so ReadLocalParcels can enumerate it without a missing-directory error.
			filePath = Path.Combine(filePath, "../");
			filePath = Path.Combine(filePath, _directoryPath);
			filePath = Path.GetFullPath(filePath);

			if (!Directory.Exists(filePath))
			{
				Directory.CreateDirectory(filePath);
			}

			return filePath;
		}

		#endregion
	}
}
