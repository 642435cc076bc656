using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using IxleLia.Framework.Extensions;

namespace IxleLia.Audio.Serato
{
	public class SeratoDatabase
	{
		public List<string> SongPaths { get; set; }

		public SeratoDatabase()
		{
			SongPaths = new List<string>();
		}

		/// <summary>
		/// Accepts only a file named "database V2" with any extension. Each stored path is joined
		/// to the root of the database file's drive.
		/// </summary>
		public static SeratoDatabase FromFile( string path, Action<int> onChunkRead )
		{
			if( path.IsNullOrWhiteSpace() )
				throw new ArgumentNullException( nameof( path ) );

            if( Path.GetFileNameWithoutExtension(path) != "database V2" )
				throw new Exception( "Invalid Database File" );

			var db = new SeratoDatabase();

			using var mappedFile = MemoryMappedFile.CreateFromFile(path);
			using var stream = mappedFile.CreateViewStream();
			using var reader = new BinaryReaderBigEndian( stream );

			// Bytes that do not start an otrk block are skipped one at a time up to the next 'o',
			// so an unknown block cannot stall the loop.
			while( reader.BaseStream.Position < reader.BaseStream.Length )
			{
				try
				{
					if( ReadTag( reader, "otrk" ) )
					{
						// The block length is read and then ignored; the ttyp and pfil fields are
						// expected right after it, in that order.
						reader.ReadInt32();
						// read through the block items
						if( ReadTag( reader, "ttyp" ) )
						{

							ReadVariableLengthString( reader );
						}

						if( ReadTag( reader, "pfil" ) )
						{
							string songPath = ReadVariableLengthString(reader);
							// Stored paths use '/' and carry no drive; they are made into Windows
							// paths on the database file's drive.
							songPath = songPath.Replace("/", "\\");
							db.SongPaths.Add(Path.Combine(Path.GetPathRoot(path), songPath));
							onChunkRead?.Invoke(1);
						}
					}
					else
					{
						reader.ReadByte();
						char nextChar;
						do
						{
							if( reader.BaseStream.Position == reader.BaseStream.Length )
								break;

							nextChar = Convert.ToChar( reader.ReadByte() );
						}
						while( nextChar != 'o' );

						if( reader.BaseStream.Position != reader.BaseStream.Length )
							reader.BaseStream.Seek( reader.BaseStream.Position - 1, SeekOrigin.Begin );
					}
				}
				catch( Exception e )
				{
					// Errors are traced and reading carries on at the current stream position.
					Tracing.TraceHandledError( e );
				}
			}
			
			return db;
		}

		/// <summary>
		/// Reads tag.Length chars and rewinds to where it started when they do not match, so a
		/// failed check consumes nothing.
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

		/// <summary>
		/// A 32-bit big-endian byte count followed by UTF-16 big-endian text.
		/// </summary>
		private static string ReadVariableLengthString( BinaryReaderBigEndian reader )
		{
			var length = reader.ReadInt32();
			var bytes = reader.ReadBytes( length );

			return Encoding.BigEndianUnicode.GetString( bytes );
		}
	}
}
