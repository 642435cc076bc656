using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using IxleLia.Framework.Extensions;

namespace IxleLia.Audio.Serato
{
	public class SeratoCrate
	{
		public List<string> SongPaths { get; set; }
		public string Name { get; set; }

		public SeratoCrate()
		{
			SongPaths = new List<string>();
		}

		/// <summary>
		/// Accepts .crate and .scrate files; the crate name is the file name without its extension.
		/// Paths are put on the crate file's drive.
		/// </summary>
		public static SeratoCrate FromFile( string path, Action<int> onChunkRead = null )
		{
			if( path.IsNullOrWhiteSpace() )
				throw new ArgumentNullException( nameof( path ) );

            if (Path.GetExtension(path) != ".crate" && Path.GetExtension(path) != ".scrate")
                throw new Exception("Invalid File Type");

			var crate = new SeratoCrate();
			crate.Name = Path.GetFileNameWithoutExtension(path);

			using var mappedFile = MemoryMappedFile.CreateFromFile(path);
			using var stream = mappedFile.CreateViewStream();
			using var reader = new BinaryReaderBigEndian( stream );

			// read tags til the end of the file
			while( reader.BaseStream.Position < reader.BaseStream.Length )
			{
				// Any otrk block without a ptrk field straight after its length is skipped without
				// reading its content.
				if( ReadTag( reader, "otrk" ) )
				{
					var blockSize = reader.ReadInt32();
					// read through the blocks items
					if( ReadTag( reader, "ptrk" ) )
					{
						// this is just an additional length
						reader.ReadBytes( 4 );

						// after those four bytes, the length is the block length
						// minus the size of the ptrk tag and the additional length (2x4)
						var filePathBytes = reader.ReadBytes( blockSize - 8);

						var file = Encoding.BigEndianUnicode.GetString( filePathBytes );
						file = file.Replace("/", "\\");
						crate.SongPaths.Add(Path.Combine(Path.GetPathRoot(path), file));
						
						onChunkRead?.Invoke(1);
					}
				}
				else
				{
					// we hit an unknown tag to try to peek through the stream bytes
					// until the next "o" character that coincides with otrk tags
					// otherwise we end up in an infinite loop

					reader.ReadByte();
					char nextChar;
					do
					{
						if( reader.BaseStream.Position == reader.BaseStream.Length )
							break;

						nextChar = Convert.ToChar( reader.ReadByte() );
					}
					while( nextChar != 'o' );

					// when done, the last peeked character is an "o"
					if( reader.BaseStream.Position != reader.BaseStream.Length )
						reader.BaseStream.Seek( reader.BaseStream.Position - 1, SeekOrigin.Begin );
				}
			}

			return crate;
		}

		/// <summary>
		/// Rewinds to the start position when the chars do not match, so the caller can test
		/// another tag at the same place.
		/// </summary>
		private static bool ReadTag( BinaryReaderBigEndian reader, string tag )
		{
			var start = reader.BaseStream.Position;
			var tagLength = tag.Length;
			var buffer = new string( reader.ReadChars( tagLength ) );
			if( buffer == tag )
				return true;

			reader.BaseStream.Seek( start, SeekOrigin.Begin );
			return false;
		}
	}
}
