using System.Collections.Generic;

namespace Minigames.PosterQuest
{
    // The posters to smack in order, and the copaganda each smack tears down
    [System.Serializable]
    public class PosterQuestNode
    {
        public List<PosterQuestPoster> posters = new List<PosterQuestPoster>();
        public List<PosterQuestCopaganda> copaganda = new List<PosterQuestCopaganda>();
    }
}
