namespace Ixmeno;

#region Imports

using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;

#endregion

/// <summary>
/// The <c>Util</c> class provides general purpose static utility methods to be used within the Ixmeno.NET library.
/// </summary>
public static class Util
{
    /// <summary>
    /// Swaps the contents of the given arguments.
    /// </summary>
    /// <typeparam name="T">The type of the arguments given as input.</typeparam>
    /// <param name="a">The first argument.</param>
    /// <param name="b">The second argument.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Swap<T>(ref T a, ref T b)
    {
        T temp = a;
        a = b;
        b = temp;
    }

    /// <summary>
    /// Expands the length of the given array so it can hold at least the required length.
    /// </summary>
    /// <typeparam name="T">The type of the arrays given as input.</typeparam>
    /// <param name="array">A reference to the array that should be expanded.</param>
    /// <param name="capacity">The minimum required capacity of the array specified as number of elements in the array.</param>
    /// <param name="keepData">Whether the current contents of the array should be kept (<c>true</c>) or discarded (<c>false</c>).</param>
    /// <param name="capacityFactor">The factor used when expanding the given array. The actual final capacity of the array may be greater than the required capacity based on this factor.</param>
    public static void EnsureCapacity<T>(ref T[] array, int capacity, bool keepData, float capacityFactor = 1f)
    {
        // Don't change the array if it's already big enough.
        if (array.Length >= capacity)
        {
            return;
        }

        // The growth factor applies to the requested capacity, not the current length, so with
        // capacity 10 and factor 1.5 the new array holds 15 elements. A factor below 1 can leave
        // the array smaller than requested.
        capacity = (int)(capacity * capacityFactor);
        T[] newArray = new T[capacity];
        if (keepData)
        {
            // Only the old length is copied; the remaining slots keep the default value of T. With
            // keepData false the caller gets an array of defaults.
            Array.Copy(array, newArray, array.Length);
        }

        // Replace the array
        array = newArray;
    }

    /// <summary>
    /// Gets all the loaded types defined in the current app domain that have a specific attribute.
    /// </summary>
    /// <typeparam name="TAttribute">The type of the attribute.</typeparam>
    /// <param name="baseType">If this parameter is given, only types that inherit from the given base type and have the specified attribute are returned.</param>
    /// <returns>An enumerator that allows iterating over all the types that have the attribute, together with the attribute instance.</returns>
    public static IEnumerable<(Type, TAttribute)> GetTypesWithAttribute<TAttribute>(Type? baseType = null) where TAttribute : Attribute
    {
        string attributeAssemblyName = typeof(TAttribute).Assembly.FullName!;
        string? baseTypeAssemblyName = baseType?.Assembly.FullName;
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            string assemblyName = assembly.FullName!;
            AssemblyName[] references = assembly.GetReferencedAssemblies();

            // Check if this assembly references the assembly that contains the attribute
            if (assemblyName != attributeAssemblyName)
            {
                // An assembly that neither defines nor references the attribute's assembly cannot
                // contain types carrying it, so it is skipped before its types are loaded.
                if (references.All(r => r.FullName != attributeAssemblyName))
                {
                    continue;
                }
            }

            // If a base type is given, check if this assembly references the assembly that contains the base-type
            if (baseTypeAssemblyName != null && assemblyName != baseTypeAssemblyName)
            {
                // The same shortcut for the base type: a type can only derive from it if its
                // assembly defines or references the base type's assembly.
                if (references.All(r => r.FullName != baseTypeAssemblyName))
                {
                    continue;
                }
            }

            // For every type that can be loaded
            foreach (Type type in assembly.GetLoadableTypes())
            {
                // Check if the type is assignable from the given base type
                if (baseType == null || baseType.IsAssignableFrom(type))
                {
                    // Matching goes by the attribute's exact type; more than one instance of the
                    // attribute on a type makes this call throw.
                    TAttribute? attribute = type.GetCustomAttribute<TAttribute>();
                    if (attribute != null)
                    {
                        // Results are produced lazily, so assemblies loaded after enumeration
                        // starts but before it reaches them are also seen.
                        yield return (type, attribute);
                    }
                }
            }
        }
    }

    public static void ShellExecute(string path)
    {
        ProcessStartInfo startInfo = new ProcessStartInfo(path);
        // Shell execution lets a document or link open in its associated application rather than
        // requiring an executable path.
        startInfo.UseShellExecute = true;
        Process.Start(startInfo);
    }

    public static async Task DownloadFileAsync(Uri uri, Stream toStream, CancellationToken cancellationToken = default, IProgress<(long, long)>? progress = null)
    {
        if (uri == null)
        {
            throw new ArgumentNullException(nameof(uri));
        }
        if (toStream == null)
        {
            throw new ArgumentNullException(nameof(toStream));
        }

        if (uri.IsFile)
        {
            await using (FileStream fileStream = File.OpenRead(uri.LocalPath))
            {
                if (progress != null)
                {
                    long totalValue = fileStream.Length;
                    byte[] readBuffer = new byte[4096];
                    long totalProcessed = 0;
                    DateTime lastProgress = DateTime.Now;
                    TimeSpan progressInterval = TimeSpan.FromMilliseconds(10d);
                    int readBytes;
                    while ((readBytes = await fileStream.ReadAsync(readBuffer, 0, readBuffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                    {
                        await toStream.WriteAsync(readBuffer, 0, readBytes, cancellationToken).ConfigureAwait(false);
                        totalProcessed += readBytes;
                        // A report is forced when the last byte is written, so the final (total,
                        // total) pair always reaches the caller. Otherwise reports are throttled
                        // to about one per 10 ms.
                        if (totalProcessed >= totalValue || DateTime.Now > lastProgress + progressInterval)
                        {
                            progress.Report((totalProcessed, totalValue));
                            lastProgress = DateTime.Now;
                        }
                    }
                }
                else
                {
                    await fileStream.CopyToAsync(toStream, cancellationToken).ConfigureAwait(false);
                }
            }
            return;
        }

        // Headers-only completion lets the body stream in as it arrives instead of being buffered
        // in memory first.
        using (HttpClient httpClient = new HttpClient())
        using (HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
        {
            response.EnsureSuccessStatusCode();
            if (progress != null)
            {
                // Without a Content-Length header the total is reported as -1. Any processed count
                // is then at least the total, so every chunk triggers a report.
                long totalValue = response.Content.Headers.ContentLength ?? -1L;
                await using (Stream contentStream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false))
                {
                    byte[] downloadBuffer = new byte[4096];
                    long downloadBytes = 0;
                    DateTime lastProgress = DateTime.Now;
                    TimeSpan progressInterval = TimeSpan.FromMilliseconds(10d);
                    int downloadReadBytes;
                    while ((downloadReadBytes = await contentStream.ReadAsync(downloadBuffer, 0, downloadBuffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                    {
                        await toStream.WriteAsync(downloadBuffer, 0, downloadReadBytes, cancellationToken).ConfigureAwait(false);
                        downloadBytes += downloadReadBytes;
                        // The comparison against -1 means throttling only applies when the server
                        // sent a length.
                        if (downloadBytes >= totalValue || DateTime.Now > lastProgress + progressInterval)
                        {
                            progress.Report((downloadBytes, totalValue));
                            lastProgress = DateTime.Now;
                        }
                    }
                }
            }
            else
            {
                // Without progress the content is copied in one call, and no report is made at
                // all.
                await response.Content.CopyToAsync(toStream, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    public static Task DownloadFileAsync(string url, Stream toStream, CancellationToken cancellationToken = default, IProgress<(long, long)>? progress = null)
    {
        return DownloadFileAsync(new Uri(url), toStream, cancellationToken, progress);
    }

    public static async Task DownloadFileAsync(Uri uri, string toFile, CancellationToken cancellationToken = default, IProgress<(long, long)>? progress = null)
    {
        // File.Create truncates an existing file, so a failed or cancelled download leaves a
        // partial file behind.
        await using (FileStream fs = File.Create(toFile))
        {
            await DownloadFileAsync(uri, fs, cancellationToken, progress);
        }
    }

    public static async Task DownloadFileAsync(string url, string toFile, CancellationToken cancellationToken = default, IProgress<(long, long)>? progress = null)
    {
        await using (FileStream fs = File.Create(toFile))
        {
            await DownloadFileAsync(url, fs, cancellationToken, progress);
        }
    }

    public static async Task<Stream> DownloadFileAsync(Uri uri, CancellationToken cancellationToken = default)
    {
        if (uri == null)
        {
            throw new ArgumentNullException(nameof(uri));
        }

        if (uri.IsFile)
        {
            // For local files the caller owns the returned stream and must dispose it.
            return File.OpenRead(uri.LocalPath);
        }

        // The client and response are not disposed here, because the returned stream reads from
        // them; disposing the stream is the caller's duty.
        HttpClient httpClient = new HttpClient();
        // The response status is never checked, so an error page body is returned like any other
        // content.
        HttpResponseMessage response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        return stream;
    }

    public static Task<Stream> DownloadFileAsync(string url, CancellationToken cancellationToken = default)
    {
        return DownloadFileAsync(new Uri(url), cancellationToken);
    }

    public static async Task<string> DownloadStringAsync(Uri uri, CancellationToken cancellationToken = default)
    {
        if (uri == null)
        {
            throw new ArgumentNullException(nameof(uri));
        }

        if (uri.IsFile)
        {
            // Local files are read as text through the file system; the cancellation token is
            // honoured only by that read.
            return await File.ReadAllTextAsync(uri.LocalPath, cancellationToken);
        }

        using (var client = new HttpClient())
        using (var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false))
        {
            // The whole body is buffered before decoding, and the status code is not checked.
            return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    public static Task<string> DownloadStringAsync(string url, CancellationToken cancellationToken = default)
    {
        return DownloadStringAsync(new Uri(url), cancellationToken);
    }
}
