using System.Threading.Tasks;

public class VideoResource : MediaResource
{
    /// <summary>The video's URL: the player streams it.</summary>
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
