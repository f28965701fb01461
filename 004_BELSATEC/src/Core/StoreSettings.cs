/*
 * Opens settings files in the application's per-user isolated storage, returning null if storage
 * is disabled, if a read-only request finds no file, or on any exception. The caller owns the
 * stream; GetStreamSettings reads it fully as text and disposes it.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace BELSATEC.Core
{
	public static class StoreSettings
	{
		public static Stream LoadSettingsStream(string path, bool wantStore)
		{
			try
			{
				if (IsolatedStorageFile.IsEnabled)
				{
					using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
					{
						if (!iso.FileExists(path))
						{
							if (!wantStore)
								return null;
							// Creates each missing parent folder of a backslash-separated path,
							// e.g. "a\b\c.xml" ensures "a" then "a\b"; the last part is the file
							// name.
							string[] parts = path.Split('\\');
							string dir = String.Empty;
							for (int i = 0; i < (parts.Length - 1); i++)
							{
								dir = String.IsNullOrEmpty(dir) ? parts[i] : dir + "\\" + parts[i];
								if (!iso.DirectoryExists(dir))
								{
									iso.CreateDirectory(dir);
								}
							}
						}
						return iso.OpenFile(path, wantStore ? FileMode.OpenOrCreate : FileMode.Open,
							wantStore ? FileAccess.ReadWrite : FileAccess.Read);
					}
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		public static string GetStreamSettings(string path)
		{
			using (Stream stream = LoadSettingsStream(path, false))
			{
				if (stream != null)
				{
					using (StreamReader sr = new StreamReader(stream))
					{
						return sr.ReadToEnd();
					}
				}
			}
			return null;
		}
	}
}
