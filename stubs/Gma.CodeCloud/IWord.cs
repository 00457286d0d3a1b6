// Stands in for Gma.CodeCloud's IWord (namespace Gma.CodeCloud.Base.TextAnalyses.Processing), which
// no package registry serves.
namespace Gma.CodeCloud.Base.TextAnalyses.Processing
{
    /// <summary>
    /// A word of the cloud with its weight.
    /// </summary>
    public interface IWord
    {
        string Name { get; }

        double Value { get; }

        /// <summary>
        /// The text shown as the word's tooltip.
        /// </summary>
        string GetCaption();
    }
}
