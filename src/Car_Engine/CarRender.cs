/*
 * Draws a car body and its wheels from a CarPhysics state using XNA models. Both Draw overloads
 * first rewrite the lighting on each BasicEffect of both models in place, and then draw. The first
 * overload builds each wheel's world matrix itself from the wheel's radius, spin angle, steering
 * and position. The second lights the car by the track height and shadow under it, and takes
 * ready-made matrices from CarPhysics.Worlds after calling UpdateMatrixs. DrawEffect draws only
 * the car body with a shader the caller supplies, swapping it into each mesh part and then putting
 * the original effects back.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Car_Engine
{
    public class CarRender
    {
        /// <summary>
        /// Shared with the caller: the Draw methods change lighting on this model's effects in
        /// place, and those settings remain after the call for any other drawing of the same Model.
        /// </summary>
        public Model WheelModel;
        public Model CarModel;

        /// <summary>
        /// Fixed model-space corrections. In XNA's row-vector convention each base matrix is the
        /// first transform applied, before any per-car or per-wheel matrix.
        /// </summary>
        public Matrix WheelBaseMatrix, CarBaseMatrix;

        public CarRender(Model _WheelModel, Matrix _WheelBaseMatrix, Model _CarModel, Matrix _CarBaseMatrix)
        {
            WheelModel = _WheelModel;
            WheelBaseMatrix = _WheelBaseMatrix;
            CarModel = _CarModel;
            CarBaseMatrix = _CarBaseMatrix;
        }

        /// <summary>
        /// Lights both models with a fixed sun and no ground light, and then draws them. Each wheel
        /// is placed using only CarPhysics data.
        /// </summary>
        public void Draw(CarPhysics _Car, Matrix _View, Matrix _Proj, BasicEffect _CarEffect)
        {
            BasicEffect Effect = _CarEffect;

            foreach (ModelMesh _mesh in CarModel.Meshes)
            {
                foreach (ModelMeshPart AModelMeshPart in _mesh.MeshParts)
                {
                    // The cast throws InvalidCastException if a mesh part carries any effect other
                    // than BasicEffect.
                    Effect = (BasicEffect)AModelMeshPart.Effect;
                    float GroundLight = 0;
                    if (GroundLight > 1) { GroundLight = 1; }

                    float SunLight = 1;
                    if (SunLight > 1) { SunLight = 1; }

                    // GroundLight and SunLight are constants here, so light 0 is always on at full
                    // strength and light 2 always off.
                    if (SunLight > 0)
                    {
                        Effect.DirectionalLight0.Enabled = true;

                        // Negating (1,-1,1) gives a light travelling along (-1,1,-1).
                        Effect.DirectionalLight0.Direction = -new Vector3(1,-1,1);

                        // Color(255,200,100) is about (1, 0.78, 0.39), so at SunLight 1 the
                        // specular and diffuse colours are both about (0.5, 0.39, 0.2).
                        Effect.DirectionalLight0.SpecularColor = new Color(255, 200, 100).ToVector3() * .5f * SunLight;
                        Effect.DirectionalLight0.DiffuseColor = new Color(255, 200, 100).ToVector3() * .5f * SunLight;
                    }
                    else
                    {
                        Effect.DirectionalLight0.Enabled = false;
                    }

                    if (GroundLight > 0)
                    {
                        Effect.DirectionalLight2.Enabled = true;
                        Effect.DirectionalLight2.Direction = Vector3.UnitZ;
                        Effect.DirectionalLight2.SpecularColor = Color.Green.ToVector3() * .1f * GroundLight;
                        Effect.DirectionalLight2.DiffuseColor = Color.Green.ToVector3() * .1f * GroundLight;
                    }
                    else
                    {
                        Effect.DirectionalLight2.Enabled = false;
                    }

                    Effect.TextureEnabled = false;
                    Effect.LightingEnabled = true;

                    // Ambient is a quarter grey (0.25 on each channel), so faces turned away from
                    // the sun are still visible.
                    Effect.AmbientLightColor = Vector3.One / 4;
                }
            }

            // The wheel effects get the same lighting, so the wheels match the body.
            foreach (ModelMesh _mesh in WheelModel.Meshes)
            {
                foreach (ModelMeshPart AModelMeshPart in _mesh.MeshParts)
                {
                    Effect = (BasicEffect)AModelMeshPart.Effect;                  

                    float GroundLight = 0;
                    if (GroundLight > 1) { GroundLight = 1; }

                    float SunLight = 1;
                    if (SunLight > 1) { SunLight = 1; }

                    if (SunLight > 0)
                    {
                        Effect.DirectionalLight0.Enabled = true;

                        Effect.DirectionalLight0.Direction = -new Vector3(1, -1, 1);

                        Effect.DirectionalLight0.SpecularColor = new Color(255, 200, 100).ToVector3() * .5f * SunLight;
                        Effect.DirectionalLight0.DiffuseColor = new Color(255, 200, 100).ToVector3() * .5f * SunLight;
                    }
                    else
                    {
                        Effect.DirectionalLight0.Enabled = false;
                    }

                    if (GroundLight > 0)
                    {
                        Effect.DirectionalLight2.Enabled = true;
                        Effect.DirectionalLight2.Direction = Vector3.UnitZ;
                        Effect.DirectionalLight2.SpecularColor = Color.Green.ToVector3() * .1f * GroundLight;
                        Effect.DirectionalLight2.DiffuseColor = Color.Green.ToVector3() * .1f * GroundLight;
                    }
                    else
                    {
                        Effect.DirectionalLight2.Enabled = false;
                    }

                    Effect.TextureEnabled = false;
                    Effect.LightingEnabled = true;

                    Effect.AmbientLightColor = Vector3.One / 4;
                }
            }

            {
                Matrix World, WheelWorld;
                {
                    // CarBaseMatrix goes first, so the model is corrected in its own space before
                    // the car's world transform is applied.
                    World = CarBaseMatrix * _Car.CarWorld;

                    // Model.Draw sets World, View and Projection on every BasicEffect, combining
                    // each bone's absolute transform with World, so those matrices need not be set
                    // by hand here.
                    CarModel.Draw(World, _View, _Proj);
                    {                        
                        {
                            for (int i = 0; i < _Car.Wheels.Count; i++)
                            {
                                WheelWorld = WheelBaseMatrix;

                                Matrix CarMat;   

                                // Non-steering wheels turn with the car body. Steering wheels use
                                // WheelRotation, which carries the steer angle.
                                if (_Car.Wheels[i].Steering == false)
                                {
                                    CarMat = _Car.CarRotation;
                                }
                                else
                                {
                                    CarMat = _Car.WheelRotation;
                                }

                                // A wheel on the negative-Y side is mirrored by negating Y. This
                                // is done before scaling, so the mirror acts on the base-corrected
                                // model.
                                if(_Car.Wheels[i].Position.Y < 0)
                                    WheelWorld *= Matrix.CreateScale(new Vector3(1,-1,1));

                                // A Frame wheel is drawn at a fixed 0.2 scale, with no spin and no
                                // offset along Direction.
                                if (_Car.Wheels[i].Frame)
                                {
                                    WheelWorld *= Matrix.CreateScale(0.2f);
                                }
                                else
                                {
                                    // The unit wheel model is scaled by the radius R. It is then
                                    // spun about Y by Angle and shifted back along Direction by R.
                                    // For example, R 0.3 with Direction (0,0,1) moves the wheel
                                    // 0.3 along -Z.
                                    WheelWorld *= Matrix.CreateScale(_Car.Wheels[i].R);
                                    WheelWorld *= Matrix.CreateRotationY(_Car.Wheels[i].Angle);
                                    WheelWorld *= Matrix.CreateTranslation(-_Car.Wheels[i].Direction * (_Car.Wheels[i].R));
                                }

                                // Rotation comes after the local shaping and before the final
                                // translation, so the wheel turns about its own mount point and
                                // not about the world origin.
                                WheelWorld *= CarMat;
                                WheelWorld *= Matrix.CreateTranslation(_Car.GetWheelPosition3D(i));
                                WheelModel.Draw(WheelWorld, _View, _Proj);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lights both models by the track under the car's centre. The car and wheel matrices come
        /// from CarPhysics.Worlds.
        /// </summary>
        public void Draw(CarPhysics _Car, Track _Track, Matrix _View, Matrix _Proj)
        {
            // Worlds is refreshed here first, so the matrices read below match the car's current
            // state.
            _Car.UpdateMatrixs();           

            Matrix World = CarBaseMatrix * _Car.Worlds[0];
            BasicEffect Effect;

            // The track is looked up by X and Y, and Z is taken as height. The height and shadow
            // are sampled once, at the car's centre, and every mesh of both models uses those same
            // values.
            Vector2 Position = new Vector2(_Car.Position.X, _Car.Position.Y);

            float HCar = _Car.Position.Z;
            float Heigh = _Track.GetHeigh(Position);
            float Shadow = _Track.GetShadow(Position);

            foreach (ModelMesh _mesh in CarModel.Meshes)
            {
                 foreach (ModelMeshPart AModelMeshPart in _mesh.MeshParts)
                 {
                     Effect = (BasicEffect)AModelMeshPart.Effect;
                     // GroundLight is the ground height minus car height plus two, capped at 1;
                     // e.g. Heigh 3, HCar 2.5 gives 2.5, capped to 1.
                     float GroundLight = (Heigh - HCar) / 1f + 2;
                     if (GroundLight > 1) { GroundLight = 1; }

                     // SunLight is the car's height above the shadow level plus one, capped at 1;
                     // e.g. HCar 5, Shadow 5.5 gives 0.5, half sunlight.
                     float SunLight = (HCar - Shadow) / 1f +1;
                     if (SunLight > 1) { SunLight = 1; }

                     // GroundLight is forced negative, so the green light 2 is always switched
                     // off whatever the height gap.
                     GroundLight = -1;

                     // SunLight never drops to zero or below, so sunlight stays enabled; deep
                     // in shadow it is only dimmed to 0.001 of full.
                     if(SunLight <= 0)
                     {
                         SunLight = .001f;
                     }
                     if (SunLight > 0)
                     {
                         Effect.DirectionalLight0.Enabled = true;
                         // The sun follows the track options and is not fixed. The light travels
                         // opposite to SunPosition.
                         Effect.DirectionalLight0.Direction = -_Track.Options.SunPosition;

                         // Specular is five times the diffuse strength; at SunLight = 1 diffuse is
                         // (1, 0.78, 0.39) * 0.5 and specular that times 5.
                         Effect.DirectionalLight0.SpecularColor = new Color(255, 200, 100).ToVector3() * .5f * SunLight * 5;
                         Effect.DirectionalLight0.DiffuseColor = new Color(255, 200, 100).ToVector3() * .5f * SunLight;
                     }
                     else
                     {
                         Effect.DirectionalLight0.Enabled = false;
                     }
                     
                     if (GroundLight > 0)
                     {
                         Effect.DirectionalLight2.Enabled = true;
                         Effect.DirectionalLight2.Direction = Vector3.UnitZ;
                         Effect.DirectionalLight2.SpecularColor = Color.Green.ToVector3() * .1f * GroundLight;
                         Effect.DirectionalLight2.DiffuseColor = Color.Green.ToVector3() * .1f * GroundLight;
                     }
                     else
                     {
                         Effect.DirectionalLight2.Enabled = false;
                     }

                     Effect.TextureEnabled = false;
                     Effect.LightingEnabled = true;

                     Effect.AmbientLightColor = Vector3.One / 4;

                     // ModelMesh.Draw does not set matrices itself, so each part gets World, View
                     // and Projection before the mesh is drawn. Every car mesh uses the same
                     // World.
                     Effect.World = World;
                     Effect.View = _View;
                     Effect.Projection = _Proj;
                 }

                _mesh.Draw();
            }

            // The wheels get the same height and shadow lighting as the body. Their matrices are
            // set later, by WheelModel.Draw.
            foreach (ModelMesh _mesh in WheelModel.Meshes)
            {
                foreach (ModelMeshPart AModelMeshPart in _mesh.MeshParts)
                {
                    Effect = (BasicEffect)AModelMeshPart.Effect;

                    float GroundLight = (Heigh - HCar) / 1f + 2;
                    if (GroundLight > 1) { GroundLight = 1; }

                    float SunLight = (HCar - Shadow) / 1f + 1;
                    if (SunLight > 1) { SunLight = 1; }

                    GroundLight = -1;

                    if(SunLight <= 0)
                    {
                        SunLight = .001f;
                    }
                    if (SunLight > 0)
                    {
                        Effect.DirectionalLight0.Enabled = true;

                        Effect.DirectionalLight0.Direction = -_Track.Options.SunPosition;

                        Effect.DirectionalLight0.SpecularColor = new Color(255, 200, 100).ToVector3() * .5f * SunLight * 5;
                        Effect.DirectionalLight0.DiffuseColor = new Color(255, 200, 100).ToVector3() * .5f * SunLight;
                    }
                    else
                    {
                        Effect.DirectionalLight0.Enabled = false;
                    }

                    if (GroundLight > 0)
                    {
                        Effect.DirectionalLight2.Enabled = true;
                        Effect.DirectionalLight2.Direction = Vector3.UnitZ;
                        Effect.DirectionalLight2.SpecularColor = Color.Green.ToVector3() * .1f * GroundLight;
                        Effect.DirectionalLight2.DiffuseColor = Color.Green.ToVector3() * .1f * GroundLight;
                    }
                    else
                    {
                        Effect.DirectionalLight2.Enabled = false;
                    }

                    Effect.TextureEnabled = false;
                    Effect.LightingEnabled = true;

                    Effect.AmbientLightColor = Vector3.One / 4;
                }
            }

            {
                Matrix WheelWorld;
                {
                    {                        
                        {
                            // Worlds[0] is the body, so wheel i uses Worlds[i + 1]. Worlds needs
                            // at least WWheels.Count + 1 entries.
                            for (int i = 0; i < _Car.WWheels.Count; i++)
                            {
                                WheelWorld = WheelBaseMatrix * _Car.Worlds[i + 1];
                                WheelModel.Draw(WheelWorld, _View, _Proj);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the car body with a custom shader. The effect must declare the World, View,
        /// Projection and WorldIT parameters. The wheels are not drawn.
        /// </summary>
        public void DrawEffect(CarPhysics _Car, Matrix _View, Matrix _Proj, Effect _Effect)
        {
            _Car.UpdateMatrixs();
            Matrix World = CarBaseMatrix * _Car.Worlds[0];

            _Effect.Parameters["World"].SetValue(World);
            _Effect.Parameters["View"].SetValue(_View);
            _Effect.Parameters["Projection"].SetValue(_Proj);
            // The inverse transpose of World*View carries normals into view space, so they stay
            // perpendicular to surfaces under non-uniform scaling.
            _Effect.Parameters["WorldIT"].SetValue(Matrix.Transpose(Matrix.Invert(World * _View)));

            foreach (ModelMesh _mesh in CarModel.Meshes)
            {
                // Each mesh gets its own queue. The parts' original effects are kept in iteration
                // order while the shader takes their place.
                Queue<Effect> Queue = new Queue<Effect>();
                foreach (ModelMeshPart AModelMeshPart in _mesh.MeshParts)
                {
                    Queue.Enqueue(AModelMeshPart.Effect);
                    AModelMeshPart.Effect = _Effect;
                }
                // Every part of this mesh now uses the one shader, with the parameters set once
                // above.
                _mesh.Draw();

                foreach (ModelMeshPart AModelMeshPart in _mesh.MeshParts)
                {
                    // A queue is first-in first-out, and the parts are walked in the same order as
                    // before, so each part gets back exactly the effect it had.
                    AModelMeshPart.Effect = Queue.Dequeue();
                }
            }
        }
    }
}
