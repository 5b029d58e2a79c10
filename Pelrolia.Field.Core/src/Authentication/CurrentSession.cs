/*
 * Keeps the one current session in Akavache's secure cache under a fixed key, so Set replaces any
 * earlier session and Clear removes it. Get awaits the cache read. Set and Clear make their cache
 * calls without awaiting them and return at once.
 */
using Akavache;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pelrolia.Field.Core.Authentication;

public class CurrentSession : ICurrentSession
{
    private readonly ILogger<CurrentSession> _logger;

    public CurrentSession(ILogger<CurrentSession> logger)
    {
        _logger = logger;
    }

    private const string Key = "current-session";

    public async Task<Session?> Get(CancellationToken cancellationToken)
    {
        try
        {
            // Akavache reports a missing key with KeyNotFoundException, which Get turns into a
            // null result after logging a warning.
            return await BlobCache.Secure.GetObject<Session>(Key);
        }
        catch (KeyNotFoundException)
        {
            _logger.LogWarning("No Current Session Could Be Found In Cache");
            return null;
        }
    }

    public void Set(Session session)
    {
        _logger.LogWarning("Setting new Session");
        BlobCache.Secure.InsertObject(Key, session);
    }

    public void Clear()
    {
        _logger.LogWarning("Clearing Session");
        BlobCache.Secure.Invalidate(Key);
    }
}
