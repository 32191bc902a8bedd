/*
 * Hands back the resource's URI itself as the playable, cached on first call, without loading any
 * data.
 */
using System.Threading.Tasks;

public class PDFResource : MediaResource
{
    public override async Task<object> GetPlayable()
    {
        if (CachedPlayable != null)
        {
            return CachedPlayable;
        }

        CachedPlayable = URI;
        return CachedPlayable;
    }
}
