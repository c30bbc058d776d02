/*
 * Static helpers that write bytes or text to files by path. The string Append, Write and WriteLine
 * and the byte Append keep one writer per path open in static dictionaries. They reuse it on later
 * calls until Close or Closedown. The Flash variants open, write and close on each call, and the
 * TP variants do the same on a pool thread. A path may be an ID registered with SetKnownPath; an
 * ID prefixed with ! must be registered, or the write is skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using IXMETRA.IO;

namespace IXMETRA
{
	public class QuickFile
	{
		public static void Append(string path,Bytes bytes,bool flush)
		{
			// The cached binary stream is always in append mode, and flush only flushes it; the
			// file stays open.
			Stream writer = ObtainBinary(path,true);
			if (writer == null) {
				return;
			}
			writer.Write(bytes.Data,0,bytes.Length);
			if (flush) {
				writer.Flush();
			}
		}
		
		public static void Append(string path,string content,bool flush)
		{
			StreamWriter writer = Obtain(path,true);
			if (writer == null) {
				return;
			}
			writer.Write(content);
			if (flush) {
				writer.Flush();
			}
		}
		
		public static void AppendLine(string path,string content,bool flush)
		{
			StreamWriter writer = Obtain(path,true);
			if (writer == null) {
				return;
			}
			writer.WriteLine(content);
			if (flush) {
				writer.Flush();
			}
		}
		
		public static void Write(string path,Bytes bytes,bool flush)
		{
			// Unlike the other Write overloads, this one is not cached: the file is created or
			// truncated, written and closed on each call. An empty buffer leaves any existing file
			// untouched, and flush has no effect here.
			string _path = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(_path) && !Directory.Exists(_path)) {
				Directory.CreateDirectory(_path);
			}
			
			if (bytes.Length > 0) {
				using (FileStream stream = File.Open(path,FileMode.Create))
				{
					using (BinaryWriter writer = new BinaryWriter(stream))
					{
						writer.Write(bytes.Data,0,bytes.Length);
					}
				}
			}
		}
		
		public static void Write(string path,string content,bool flush)
		{
			// append is false only for the first open. Later calls reuse the cached writer and
			// keep appending, so the file is truncated once per open.
			StreamWriter writer = Obtain(path,false);
			if (writer == null) {
				return;
			}
			writer.Write(content);
			if (flush) {
				writer.Flush();
			}
		}
		
		public static void WriteLine(string path,string content,bool flush)
		{
			StreamWriter writer = Obtain(path,false);
			if (writer == null) {
				return;
			}
			writer.WriteLine(content);
			if (flush) {
				writer.Flush();
			}
		}
		
		public static void Flash(string path,Bytes bytes)
		{
			string _path = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(_path) && !Directory.Exists(_path)) {
				Directory.CreateDirectory(_path);
			}
			
			// Zero-length data skips opening, so no file is created for it.
			if (bytes.Length > 0) {
				using (FileStream stream = File.Open(path,FileMode.Append))
				{
					using (BinaryWriter writer = new BinaryWriter(stream))
					{
						writer.Write(bytes.Data,0,bytes.Length);
					}
				}
			}
		}
		
		public static void Flash(string path,string content)
		{
			StreamWriter writer = Open(path,true);
			if (writer == null) {
				return;
			}
			writer.Write(content);
			writer.Flush();
			// Each call closes its writer, and no cache entry is made.
			writer.Close();
		}
		
		public static void FlashLine(string path,string content)
		{
			StreamWriter writer = Open(path,true);
			if (writer == null) {
				return;
			}
			writer.WriteLine(content);
			writer.Flush();
			writer.Close();
		}
		
		public static void TPFlash(string path,Bytes bytes)
		{
			ThreadPool.QueueUserWorkItem(TPFlash,new Info(path,bytes));
		}
		
		public static void TPFlash(string path,string content)
		{
			ThreadPool.QueueUserWorkItem(TPFlash,new Info(path,content,false));
		}
		
		public static void TPFlashLine(string path,string content)
		{
			ThreadPool.QueueUserWorkItem(TPFlash,new Info(path,content,true));
		}
		
		private static void TPFlash(object obj)
		{
			Info info = obj as Info;
			if (info == null) {
				return;
			}
			
			if (info.IsText)
			{
				if (info.IsLine)
				{
					FlashLine(info.Path,info.Content);
				}
				else
				{
					Flash(info.Path,info.Content);
				}
			}
			else
			{
				// Only the byte path catches IOException; a text write that throws is not caught
				// here.
				try {
					Flash(info.Path,info.Bytes);
				}
				catch (IOException) {
				}
			}
		}
		
		private class Info
		{
			public Info(string _path,string _content,bool _isLine)
			{
				path = _path;
				content = _content;
				bytes = null;
				isLine = _isLine;
				isText = true;
			}
			
			public Info(string _path,Bytes _bytes)
			{
				path = _path;
				content = null;
				bytes = _bytes;
				isLine = false;
				isText = false;
			}
			
			public string Path
			{
				get { return path; }
			}
			
			public string Content
			{
				get { return content; }
			}
			
			public Bytes Bytes
			{
				get { return bytes; }
			}
			
			public bool IsLine
			{
				get { return isLine; }
			}
			
			public bool IsText
			{
				get { return isText; }
			}
			
			private string path;
			private string content;
			private Bytes bytes;
			private bool isLine;
			private bool isText;
		}
		
		public static void Close(string path)
		{
			// The cache key drops a leading !, so !log and log name the same entry.
			if (IsOnlyKnown(path)) {
				path = path.Substring(1);
			}
			
			StreamWriter writer;
			// Only one entry is closed per call: when a text writer exists for the key, a binary
			// stream under the same key stays open.
			if (Writers != null && Writers.TryGetValue(path,out writer)) {
				writer.Flush();
				writer.Close();
				Writers.Remove(path);
				return;
			}
			
			Stream stream;
			if (BinaryWriters != null && BinaryWriters.TryGetValue(path,out stream)) {
				stream.Flush();
				stream.Close();
				BinaryWriters.Remove(path);
			}
		}
		
		public static void Closedown()
		{
			if (Writers != null) {
				foreach (StreamWriter writer in Writers.Values) {
					try {
						writer.Flush();
						writer.Close();
					}
					catch(Exception) {
					}
				}
				// Setting the dictionaries to null lets Obtain and ObtainBinary rebuild them on
				// the next write.
				Writers = null;
			}
			
			if (BinaryWriters != null) {
				foreach (Stream stream in BinaryWriters.Values) {
					try {
						stream.Flush();
						stream.Close();
					}
					catch (Exception) {
					}
				}
				BinaryWriters = null;
			}
		}
		
		private static Dictionary<string,Stream> BinaryWriters;
		private static Dictionary<string,StreamWriter> Writers;
		
		public static void SetKnownPath(string pathID,string path)
		{
			// Clearing first lets a second registration replace the first instead of throwing on a
			// duplicate key.
			ClearKnownPath(pathID);
			if (KnownPaths == null) {
				KnownPaths = new Dictionary<string,string>();
			}
			KnownPaths.Add(pathID,path);
		}
		
		public static void ClearKnownPath(string pathID)
		{
			if (KnownPaths == null) return;
			KnownPaths.Remove(pathID);
		}
		
		public static bool GetKnownPath(string pathID,out string path)
		{
			path = null;
			if (KnownPaths == null)
				return false;
			
			// The ! prefix is ignored for lookup, so !log and log both resolve a registered log.
			if (IsOnlyKnown(pathID)) {
				pathID = pathID.Substring(1);
			}
			
			if (!KnownPaths.TryGetValue(pathID,out path))
				return false;
			
			return true;
		}
		
		private static Dictionary<string,string> KnownPaths;
		
		private static StreamWriter Open(string path,bool append)
		{
			string _path = null;
			// For example, after SetKnownPath("log", path), both log and !log resolve to path. An
			// unregistered !other keeps its ! and returns null below, while an unregistered other
			// is used as a literal path.
			if (GetKnownPath(path,out _path)) {
				path = _path;
			}
			
			if (IsOnlyKnown(path)) {
				return null;
			}
			
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}
			
			StreamWriter writer = null;
			bool busy = false;
			int nmrBusy = 0;
			do {
				try
				{
					busy = false;
					// An IOException whose message contains "another process" is retried after
					// Thread.Sleep(0), up to 10 attempts. After the tenth, or on any other
					// IOException, the loop ends with writer null.
					writer = new StreamWriter(path,append);
				}
				catch (IOException io) {
					bool procBusy = io.Message.Contains("another process");
					if (procBusy) {
						if (++nmrBusy < 10) {
							busy = true;
							Thread.Sleep(0);
							continue;
						}
					}
				}
			} while (busy);
			
			return writer;
		}
		
		private static System.IO.Stream OpenBinary(string path,bool append)
		{
			string _path = null;
			if (GetKnownPath(path,out _path)) {
				path = _path;
			}
			
			if (IsOnlyKnown(path)) {
				return null;
			}
			
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}
			
			FileStream writer = null;
			bool busy = false;
			int nmrBusy = 0;
			do {
				try
				{
					busy = false;
					// This always opens in append mode, whatever append says, and lets others read
					// the file meanwhile.
					writer = new FileStream(path,FileMode.Append,FileAccess.Write,FileShare.Read);
				}
				catch (IOException io) {
					bool procBusy = io.Message.Contains("another process");
					if (procBusy) {
						if (++nmrBusy < 10) {
							busy = true;
							Thread.Sleep(0);
							continue;
						}
					}
				}
			} while (busy);
			
			return writer;
		}
		
		private static StreamWriter Obtain(string path,bool append)
		{
			if (Writers == null) {
				Writers = new Dictionary<string,StreamWriter>();
			}
			
			string _path = path;
			if (IsOnlyKnown(path)) {
				_path = path.Substring(1);
			}
			
			StreamWriter writer = null;
			// A cached writer is returned as it is, whatever append says now.
			if (Writers.TryGetValue(_path,out writer)) {
				return writer;
			}
			
			writer = Open(path,append);
			// A failed open is not cached, so the next call tries again.
			if (writer != null) {
				Writers.Add(_path,writer);
			}
			return writer;
		}
		
		private static Stream ObtainBinary(string path,bool append)
		{
			if (BinaryWriters == null) {
				BinaryWriters = new Dictionary<string,Stream>();
			}
			
			string _path = path;
			if (IsOnlyKnown(path)) {
				_path = path.Substring(1);
			}
			
			Stream writer = null;
			if (BinaryWriters.TryGetValue(_path,out writer)) {
				return writer;
			}
			
			writer = OpenBinary(path,append);
			if (writer != null) {
				BinaryWriters.Add(_path,writer);
			}
			return writer;
		}
		
		private static bool IsOnlyKnown(string pathID)
		{
			if (string.IsNullOrEmpty(pathID)) return false;
			// A leading ! marks a path ID that must be registered.
			return (pathID[0] == '!');
		}
	}
}
