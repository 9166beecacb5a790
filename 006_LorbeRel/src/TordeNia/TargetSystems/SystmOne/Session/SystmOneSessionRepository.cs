/*
 * Keeps a list of pending filing operations in one XML file in the storage folder, read and
 * rewritten whole on each change. Each public method waits on one shared single-slot semaphore, so
 * on a given instance adds, deletes and reads run one at a time and a read never overlaps a
 * rewrite. Adding loads the stored session or starts a new one, appends, and writes the whole file
 * back. Deleting removes the first entry with a matching Id and rewrites only when something was
 * removed.
 */
using TordeNia.Widget.BuddyCommon;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Session;

public class SystmOneSessionRepository : ISystmOneSessionRepository
{
    private readonly IDirectoryLocationProvider _directoryLocationProvider;

    /// <summary>
    /// Allows one holder at a time; SemaphoreSlim only serialises callers sharing this instance
    /// within the process.
    /// </summary>
    private readonly SemaphoreSlim _fileSemaphore = new(initialCount: 1, maxCount: 1);

    public SystmOneSessionRepository(IDirectoryLocationProvider directoryLocationProvider)
    {
        _directoryLocationProvider = directoryLocationProvider;
    }

    public async Task AddPendingFilingOperationAsync(SystmOneFilingOperation operation)
    {
        // Waiting happens before the try, so the finally releases only a slot that was actually
        // taken.
        await _fileSemaphore.WaitAsync();

        try
        {
            var serializer = CreateSerializer();
            SystmOneSession? session;

            if (File.Exists(FilePath))
            {
                using var readFileStream = new FileStream(FilePath, FileMode.Open);
                session = (SystmOneSession?)serializer.Deserialize(readFileStream);
            }
            else
            {
                var directory = new DirectoryInfo(_directoryLocationProvider.StorageFolder);
                session = new SystmOneSession();
            }

            // A stored session may have no list, so an empty one is created before appending.
            if (session.PendingFilingOperations == null)
            {
                session.PendingFilingOperations = [];
            }

            session.PendingFilingOperations.Add(operation);

            // FileMode.Create truncates an existing file, so the new XML fully replaces the old
            // content.
            using var writeFileStream = new FileStream(FilePath, FileMode.Create);
            serializer.Serialize(writeFileStream, session);
        }
        finally
        {
            _fileSemaphore.Release();
        }
    }

    public async Task DeletePendingFilingOperationAsync(SystmOneFilingOperation operation)
    {
        await _fileSemaphore.WaitAsync();

        try
        {
            if (!File.Exists(FilePath))
            {
                return;
            }

            var serializer = CreateSerializer();

            SystmOneSession? session;

            // The block closes the read stream before the same path is reopened for writing below.
            using (var readFileStream = new FileStream(FilePath, FileMode.Open))
            {
                session = (SystmOneSession?)serializer.Deserialize(readFileStream);
            }

            if (session.PendingFilingOperations == null)
            {
                return;
            }

            // Matches on Id only and takes the first hit: with Ids [a, b, a], deleting a leaves
            // [b, a].
            var match = session.PendingFilingOperations.FindIndex(o => o.Id == operation.Id);

            // With no match the file is left untouched.
            if (match == -1)
            {
                return;
            }

            session.PendingFilingOperations.RemoveAt(match);

            using var writeFileStream = new FileStream(FilePath, FileMode.Create);

            serializer.Serialize(writeFileStream, session);
        }
        finally
        {
            _fileSemaphore.Release();
        }
    }

    public async Task<SystmOneFilingOperation[]> GetPendingFilingOperationsAsync()
    {
        await _fileSemaphore.WaitAsync();

        try
        {
            if (!File.Exists(FilePath))
            {
                // A missing file means nothing is pending; the file is not created here.
                return [];
            }

            var serializer = CreateSerializer();

            using var readFileStream = new FileStream(FilePath, FileMode.Open);

            // ToArray hands back a copy, so callers cannot alter the list that gets saved.
            return ((SystmOneSession)serializer.Deserialize(readFileStream))
                .PendingFilingOperations.ToArray();
        }
        finally
        {
            _fileSemaphore.Release();
        }
    }

    /// <summary>
    /// Recomputed on every access from the provider's current StorageFolder.
    /// </summary>
    private string FilePath =>
        Path.Combine(_directoryLocationProvider.StorageFolder, SystmOneFilingOperation.FileName);

    private XmlSerializer CreateSerializer() => new(typeof(SystmOneSession));
}
