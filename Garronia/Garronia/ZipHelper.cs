using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Garronia
{
	public static class ZipHelper
	{
		public static IOperationResult<CompressionResult> CreateZipFile(string fileName, List<string> files,
			string password = null)
		{
			if (files == null || files.Count == 0)
			{
				return OperationResult.ToResult(new CompressionResult()
				{
					ArchiveCreated = false
				});
			}

			return OperationResult.Try(() =>
			{
				var filesAdded = new List<string>();
				using (var zip = ZipFile.Create(fileName))
				{
					zip.BeginUpdate();
					
					if (!string.IsNullOrEmpty(password))
					{
						zip.Password = password;
#pragma warning disable 618
						zip.UseZip64 = UseZip64.On;
#pragma warning restore 618
					}

					zip.CommitUpdate();
					
					foreach (var file in files)
					{
						using (var fileStream = File.OpenRead(file))
						{
							var entryName = Path.GetFileName(file);
							zip.BeginUpdate();
							var ds = new StaticDataSource();
							ds.SetStream(fileStream);
							zip.Add(ds, entryName, CompressionMethod.Deflated, true);
							zip.CommitUpdate();
							filesAdded.Add(entryName);
						}
					}

					zip.Close();
					return new CompressionResult()
					{
						ArchiveCreated = true,
						Password = password,
						ArchivePath = fileName,
						FilesAdded = filesAdded.ToArray()
					};
				}
			});
		}

		public static IOperationResult<string> GetArchivePassword(Guid mailId)
		{
			return OperationResult.ToResult(mailId.ToString());
		}
		
		private class StaticDataSource : IStaticDataSource
        {
            // Store the stream we're dealing with
            private Stream _stream;

            // Implement method of IStaticDataSource to supply the stream to the Zip library
            public Stream GetSource()
            {
                return _stream;
            }

            // Call this to set the stream 
            public void SetStream(Stream inputStream)
            {
                _stream = inputStream;
                _stream.Position = 0;
            }
        }

		public class CompressionResult
		{
			public bool ArchiveCreated { get; set; }
			public string Password { get; set; }
			public string ArchivePath { get; set; }
			public string[] FilesAdded { get; set; }
		}
	}
}
