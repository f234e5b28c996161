namespace System.IO
{
    using Runtime.InteropServices;
    using Threading.Tasks;

    /// <summary>
    /// Erweitert BinaryReader um zusätzliche Methoden.
    /// </summary>
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Liest so viele Bytes, wie die Struktur groß ist, und legt sie in die Struktur.
        /// </summary>
        /// <typeparam name="T">Der Strukturtyp.</typeparam>
        /// <param name="reader">Der Leser.</param>
        public static async Task<T> ReadStructAsync<T>(this BinaryReader reader) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf<T>()];
            int read = 0;
            while (read < bytes.Length)
            {
                int count = await reader.BaseStream.ReadAsync(bytes, read, bytes.Length - read).ConfigureAwait(false);
                if (count == 0)
                    throw new EndOfStreamException();
                read += count;
            }

            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
