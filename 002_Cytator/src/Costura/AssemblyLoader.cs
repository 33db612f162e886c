/*
 * Resolves assemblies the runtime cannot find by loading them from deflate-compressed manifest
 * resources embedded in the executing assembly. Attach hooks ResolveAssembly onto the current
 * AppDomain's AssemblyResolve event once. Each resolve first checks a cache of names that already
 * failed, then looks for a loaded assembly with the same simple name and culture, and only then
 * looks up the lowercased name in the resource tables built by the static constructor. Found bytes
 * are inflated into memory and loaded with their symbol file when one is mapped. Only the failure
 * cache is locked; the name tables are filled once and afterwards only read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
	[ExcludeFromCodeCoverage]
	internal static class AssemblyLoader
	{
		/// <summary>
		/// Guards nullCache, since resolve events can be raised on several threads at once.
		/// </summary>
		private static readonly object nullCacheLock = new object();
		/// <summary>
		/// Full requested names that no resource could satisfy; only the keys matter, and a cached
		/// name makes later requests return null at once.
		/// </summary>
		private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

		/// <summary>
		/// Maps a lowercased simple name, prefixed with the culture name for satellite assemblies,
		/// to its embedded resource name.
		/// </summary>
		private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();

		/// <summary>
		/// Same keys as assemblyNames but for symbol resources; a missing key means the assembly
		/// loads without symbols.
		/// </summary>
		private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

		/// <summary>
		/// 0 until Attach runs, then 1; it is exchanged atomically so the handler is subscribed at
		/// most once.
		/// </summary>
		private static int isAttached;

		static AssemblyLoader()
		{
			assemblyNames.Add("bouncycastle.crypto", "costura.bouncycastle.crypto.dll.compressed");
			assemblyNames.Add("fleck", "costura.fleck.dll.compressed");
			symbolNames.Add("fleck", "costura.fleck.pdb.compressed");
			assemblyNames.Add("inthehand.net.personal", "costura.inthehand.net.personal.dll.compressed");
			assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
			assemblyNames.Add("cytator.bluetoothtelephony.common", "costura.cytator.bluetoothtelephony.common.dll.compressed");
			symbolNames.Add("cytator.bluetoothtelephony.common", "costura.cytator.bluetoothtelephony.common.pdb.compressed");
		}

		private static string CultureToString(CultureInfo culture)
		{
			// A null culture and the invariant culture both give an empty string, so they compare
			// as equal in ReadExistingAssembly.
			if (culture == null)
			{
				return "";
			}

			return culture.Name;
		}

		private static Assembly ReadExistingAssembly(AssemblyName name)
		{
			var currentDomain = AppDomain.CurrentDomain;
			var assemblies = currentDomain.GetAssemblies();

			foreach (var assembly in assemblies)
			{
				var assemblyName = assembly.GetName();

                // Version and public key are ignored, so any loaded assembly with a matching name
                // and culture, compared case-insensitively, is returned.
                if (String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
				{
					return assembly;
				}
			}

			return null;
		}

		private static void CopyTo(Stream source, Stream destination)
		{
			var buffer = new byte[81920];
			int read;
			// Copies fixed-size chunks until Read returns 0, which marks the end of the source.
			while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
			{
				destination.Write(buffer, 0, read);
			}
		}

		private static Stream LoadStream(string fullname)
		{
			var executingAssembly = Assembly.GetExecutingAssembly();
			// Only names ending in .compressed are inflated; any other resource stream is returned
			// as it is, and the caller owns it.
			if (fullname.EndsWith(".compressed"))
			{
				// The data is raw deflate and is inflated fully into memory before the resource
				// stream closes.
				using (var resourceStream = executingAssembly.GetManifestResourceStream(fullname))
				using (var deflateStream = new DeflateStream(resourceStream, CompressionMode.Decompress))
				{
					var memoryStream = new MemoryStream();
					CopyTo(deflateStream, memoryStream);
					// Rewinds the stream so the caller reads from the first byte.
					memoryStream.Position = 0;

					return memoryStream;
				}
			}

			return executingAssembly.GetManifestResourceStream(fullname);
		}

		private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
		{
			string resourceName;
			// A name with no entry gives null, which callers treat as not embedded.
			if (resourceNames.TryGetValue(name, out resourceName))
			{
				return LoadStream(resourceName);
			}

			return null;
		}

		private static byte[] ReadStream(Stream stream)
		{
			var buffer = new byte[stream.Length];
			stream.Read(buffer, 0, buffer.Length);
			return buffer;
		}

		private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
		{
			// Example: a neutral-culture request for Fleck gives the key fleck, and a request for
			// Foo.resources with culture de gives de.foo.resources.
			var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
			if (requestedAssemblyName.CultureInfo != null && !String.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
			{
				assemblyName = String.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
			}

			byte[] assemblyData;
			using (var stream = LoadStream(assemblyNames, assemblyName))
			{
				if (stream == null)
				{
					return null;
				}

				assemblyData = ReadStream(stream);
			}

			// Symbols are looked up under the same key, after the assembly bytes are read and
			// their stream disposed.
			using (var stream = LoadStream(symbolNames, assemblyName))
			{
				if (stream != null)
				{
					var symbolData = ReadStream(stream);
					return Assembly.Load(assemblyData, symbolData);
				}
			}

			return Assembly.Load(assemblyData);
		}

		public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
		{
			lock (nullCacheLock)
			{
				// Checked before e.Name is parsed, so a repeated miss costs only a dictionary
				// lookup.
				if (nullCache.ContainsKey(e.Name))
				{
					return null;
				}
			}

			var requestedAssemblyName = new AssemblyName(e.Name);
			// Returning an already loaded match avoids loading a second copy of the same assembly
			// from bytes.
			var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
			if (existingAssembly != null)
			{
				return existingAssembly;
			}

			var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
			if (assembly == null)
			{
				lock (nullCacheLock)
				{
					// The miss is recorded before the fallback load, so a nested resolve for the
					// same name raised by that load returns null instead of recursing.
					nullCache[e.Name] = true;
				}
				// A normal load is tried only when Flags is exactly Retargetable; otherwise null
				// tells the runtime the name stays unresolved.
				if (requestedAssemblyName.Flags == AssemblyNameFlags.Retargetable)
				{
					assembly = Assembly.Load(requestedAssemblyName);
				}
			}

			return assembly;
		}

		public static void Attach()
		{
			// Exchange returns the old value, so only the first caller sees 0 and subscribes.
			if (Interlocked.Exchange(ref isAttached, 1) == 1)
			{
				return;
			}

			AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
		} 
	}
}
