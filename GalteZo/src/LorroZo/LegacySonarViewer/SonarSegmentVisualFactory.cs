/*
 * Chooses the segment visual class by channel. The three downward channels get the base visual,
 * and the two side-scan channels get the time-mirrored side-scan visual. These are the same five
 * channels that SegmentBrush has transforms for.
 */
namespace LorroZo.LegacySonarViewer
{
    using global::LorroZo.Core;
    using global::LorroZo.FileHandling.SonarDB;
    using LorroZo.Models.Sonar;
    using GalteZo.SonarViewer;

    public static class SonarSegmentVisualFactory
    {
        public static SonarSegmentVisual
            CreateSonarSegmentVisual(SonarViewerVisual viewerVisual, SonarDBSegmentInfo segment,
                SonarViewerChannelDisplayViewModel viewerDisplayModel)
        {
            switch (segment.Channel)
            {
                case eSonarChannel.echobottomdownlow:
                case eSonarChannel.echogoodstuffdownhigh:
                case eSonarChannel.echowatercolumndownmiddle:
                {
                    return new SonarSegmentVisual(viewerVisual, segment, viewerDisplayModel);
                }

                case eSonarChannel.sidescanportsoft:
                case eSonarChannel.sidescanstarboardsoft:
                {
                    return new SonarSSSegmentVisual(viewerVisual, segment, viewerDisplayModel);
                }
            }

            // Reached for any channel not listed above, including values outside the enum.
            throw new System.ArgumentOutOfRangeException();
        }
    }
}
