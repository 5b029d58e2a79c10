/*
 * Stores the signed-in session; handlers await Get to read its access token.
 */
using System.Threading;

namespace Pelrolia.Field.Core.Authentication
{
    public interface ICurrentSession
    {
        Task<Session> Get(CancellationToken cancellationToken);
        void Set(Session session);
        void Clear();
    }
}
