/*
 * Holds texture coordinate points in a circular buffer, of 5000 points by default or a given
 * capacity, together with a texture and its S and T wrap modes. Each setter and SetWrapModes
 * changes state only when a value differs, then calls the texture's Update, so a texture must be
 * assigned before any wrap mode changes.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Data;

namespace Cyvator.qdex.Core.Models
{
    public class QModelTextureCoordinates : QModel, IQModelTextureCoordinates
    {
        private IQCircularBuffer<QPoint> points;
        private IQTexture texture;

        private QTextureCoordinateWrapMode wrapS;
        private QTextureCoordinateWrapMode wrapT;

        public QModelTextureCoordinates(int capacity)
        {
            this.points = new QCircularBufferPoint(capacity);
            this.texture = null;
        }

        public QModelTextureCoordinates()
        {
            this.points = new QCircularBufferPoint(5000);
            this.texture = null;
        }

        public IQCircularBuffer<QPoint> Points => this.points;

        /// <summary>
        /// The newly assigned texture is the one whose Update is called.
        /// </summary>
        public IQTexture Texture
        {
            get => this.texture;
            set
            {
                if (value != this.texture)
                {
                    this.texture = value;
                    this.texture.Update();
                }
            }
        }

        public QTextureCoordinateWrapMode WrapS
        {
            get => this.wrapS;
            set
            {
                if (value != this.wrapS)
                {
                    this.wrapS = value;
                    this.texture.Update();
                }
            }
        }

        public QTextureCoordinateWrapMode WrapT
        {
            get => this.wrapT;
            set
            {
                if (value != this.wrapT)
                {
                    this.wrapT = value;
                    this.texture.Update();
                }
            }
        }

        /// <summary>
        /// Changing either mode or both costs a single Update call rather than one per mode.
        /// </summary>
        public void SetWrapModes(QTextureCoordinateWrapMode s, QTextureCoordinateWrapMode t)
        {
            if (s != this.wrapS || t != this.wrapT)
            {
                this.wrapS = s;
                this.wrapT = t;
                this.texture.Update();
            }
        }
    }
}
