using IxleLia.Data;
using IxleLia.UI;

namespace IxleLia.Audio
{
    public class TagConstructionContext
    {
        public KeyAndTempoInfo Values { get; set; }

        public ITempoPresenter TempoPresenter { get; set; }
    }
}
