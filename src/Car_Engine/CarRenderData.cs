/*
 * Holds a CarRender's two base matrices as a value that can be copied out, written back onto a
 * renderer and converted to and from bytes through StructManager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Car_Engine
{
    public struct CarRenderData
    {
        // 1 - 16
        // 2 - 16
        public Matrix WheelBaseMatrix;
        public Matrix CarBaseMatrix;
        
        /// <summary>
        /// Captures the matrices; ApplyToCarRender writes them back onto the given renderer.
        /// </summary>
        public CarRenderData(CarRender _Render)
        {
            WheelBaseMatrix = _Render.WheelBaseMatrix;
            CarBaseMatrix = _Render.CarBaseMatrix;
        }

        public void ApplyToCarRender(CarRender _Render)
        {
            _Render.WheelBaseMatrix = WheelBaseMatrix;
            _Render.CarBaseMatrix = CarBaseMatrix;
        }

        public byte[] Save()
        {
            return StructManager.StructToArray(this);
        }

        public static CarRenderData Load(byte[] _Data)
        {
            return (CarRenderData)StructManager.ArrayToStruct(_Data, typeof(CarRenderData));
        }
    }
}
