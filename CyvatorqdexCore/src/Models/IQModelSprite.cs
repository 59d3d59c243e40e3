/*
 * Plot element with Translate, Rotate and Scale, where Scale defaults both factors to 1f.
 */
namespace Cyvator.qdex.Core.Models
{
    public interface IQModelSprite : IQModelPlotElement
    {
        void Translate(float x, float y);
        void Rotate(float rad);
        void Scale(float x = 1f, float y = 1f);
    }
}
