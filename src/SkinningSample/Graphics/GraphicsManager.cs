/*
 * Central rendering state for the game, reached through one lazily created instance: camera view
 * and projection, a light-space shadow map, and every 2D overlay. initialize must run once with
 * the device, content and sprite batch before anything else, and initializeBones must run for each
 * player before DrawCharacter. A frame then goes Update (sets view and camera frustum),
 * startShadowMap, model draws with a shadow-writing technique, finishShadowMap (unbinds and blurs
 * the map), then model draws that sample shadowMap. view, projection, lightViewProjection,
 * lightDir and shadowMap are fields shared by all 3D draw methods, and each also feeds a small
 * grey point light that follows Disc.Instance.position. Each UI method opens and closes its own
 * immediate-mode SpriteBatch pass.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using SkinningSample.GamePlay.Disc;
using SkinningSample.Network;
namespace SkinningSample.Graphics
{
    /// <summary>
    /// Only one instance exists, created by the Instance getter; the constructor is private, so
    /// other code cannot build a second one.
    /// </summary>
    class GraphicsManager
    {
        /// <summary>
        /// Multiplied onto world matrices after the model's own transform, so it shrinks positions
        /// as well as sizes: a model placed at (10,0,0) is drawn at (7,0,0). The disc position sent
        /// as attLightPos is scaled the same way so the point light stays over the shrunken disc.
        /// </summary>
        public const float SCALE_FACTOR = 0.7f; //0.5 == half-size characters

        #region Members
        //light for movie screen!
        Vector4 lightColor = new Vector4(1, 1, 1, 1);
        /// <summary>
        /// Light colour, ambient, shininess and specular power are sent only by
        /// DrawModelWithNormalMap.
        /// </summary>
        Vector4 ambientLightColor = new Vector4(.2f, .2f, .2f, 1);
        float shininess = 0.3f;
        float specularPower = 16;
        /// <summary>
        /// Holds the lazily created singleton that Instance returns.
        /// </summary>
        private static GraphicsManager instance;

        private GamePadState currentGamePadState = new GamePadState();
        private KeyboardState currentKeyboardState = new KeyboardState();


        /// <summary>
        /// Angle in radians of a light orbiting the Y axis at radius 50 and height 120. After 1 s
        /// at 0.5 rad/s it sits near (43.9, 120, -24.0).
        /// </summary>
        private float lightRotation = 0.0f;
        private const float LightHeight = 120.0f;
        private const float LightRotationRadius = 50.0f;
        private const float LightRotationSpeed = 0.5f;
        /// <summary>
        /// Rebuilt from view * projection in UpdateCameraShadowMap.
        /// </summary>
        private BoundingFrustum cameraFrustum = new BoundingFrustum(Matrix.Identity);
        private Vector3 lightPosition = new Vector3();
        /// <summary>
        /// The light camera in CreateLightViewProjectionMatrix looks along -lightDir, so this
        /// positive-Y value makes it look mostly downward. updateLights replaces it with the
        /// normalized direction from the orbiting light to the origin.
        /// </summary>
        Vector3 lightDir = new Vector3(-1.0f / 3.0f, 29.0f / 30.0f, 11.0f / 30.0f);
        /// <summary>
        /// When true, DrawCharacter applies SCALE_FACTOR; setCamera does not change this field
        /// because its parameter of the same name shadows it.
        /// </summary>
        public bool ingame = false;
        /// <summary>
        /// One bone-transform buffer per player: index 0 uses transforms0, any other player number
        /// uses transforms1. Both stay null until initializeBones runs for that player.
        /// </summary>
        private Matrix[] transforms0;
        private Matrix[] transforms1;

        /// <summary>
        /// Square shadow-map size in texels; the blur component is given the same size so its
        /// output matches.
        /// </summary>
        const int shadowMapWidthHeight = 1024;
        /// <summary>
        /// Used for the 1280/720 ≈ 1.78 aspect ratio and for centring UI elements on screen.
        /// </summary>
        const int windowWidth = 1280;
        const int windowHeight = 720;
        
        /// <summary>
        /// Camera presets for play and for selection; setCamera copies one pair into cameraForward
        /// and cameraPosition.
        /// </summary>
        Vector3 GAME_cameraForward = new Vector3(0.0007087658f, -0.9601617f, -0.2794442f);
        Vector3 GAME_cameraPosition = new Vector3(-0.6660309f, 135.4785f, 34.33657f);

        Vector3 SELECT_cameraPosition = new Vector3(-58.49455f, 17.83387f, 94.70458f);
        Vector3 SELECT_cameraForward = new Vector3(0.1656554f, -0.05566548f, -0.9846115f);

        /// <summary>
        /// Current camera, read by UpdateCameraShadowMap. These starting values apply until
        /// setCamera is first called.
        /// </summary>
        Vector3 cameraForward = new Vector3(0.0007155763f, -0.9593762f, -0.2821294f);
        Vector3 cameraPosition = new Vector3(-0.656172f, 122.2604f, 30.44947f);

        public SpriteFont gameFont;
        public SpriteFont gamertagFont;

        //for debug only.
        public float latency = 0;
        public float timeBetweenPackets = 0;
        #endregion

        #region Shadow Map Members
        /// <summary>
        /// True between startShadowMap and finishShadowMap.
        /// </summary>
        public bool creatingShadowMap = false;
        public ContentManager Content;

        /// <summary>
        /// shadowRenderTarget is the surface rendered into. shadowMap is whatever texture effects
        /// sample: first that target, then the blur's output.
        /// </summary>
        RenderTarget2D shadowRenderTarget;
        Texture2D shadowMap;
        Texture2D points2;
        Texture2D points3;
        Texture2D points5;
        /// <summary>
        /// Ten digit images each, indexed 0–9; callers reduce values with % 10 before indexing.
        /// </summary>
        Texture2D[] pointNumbers;
        Texture2D[] roundNumbers;

        Texture2D drawMatchBackground;
        Texture2D winnerBackground;
        Texture2D pointScoredBackground;
        Texture2D roundStartBackground;
        Texture2D vsStartBackground;
        Texture2D tiebreakBackground;
        #endregion

        #region Device Storage
        public SpriteBatch spriteBatch;
        private BlurComponent mBlur;
        public Matrix view;
        public Matrix projection;
        /// <summary>
        /// Computed once per shadow pass in startShadowMap, so the shadow-writing draws and the
        /// later shadow-sampling draws use the same matrix.
        /// </summary>
        private Matrix lightViewProjection;
        public GraphicsDevice device;
        #endregion



        /// <summary>
        /// This is a Singleton.  Set your variables for Effects in the class constructor.
        /// </summary>
        private GraphicsManager()
        {
            this.creatingShadowMap = false;
        }
        /// <summary>
        /// Sizes the buffer from this model's bone count. DrawCharacter later copies this player's
        /// model bones into it, so it must be the same model; a smaller array makes that copy fail
        /// outside the try block.
        /// </summary>
        public void initializeBones(Model m, int playerNumber)
        {
            if (playerNumber == 0)
            {
                transforms0 = new Matrix[m.Bones.Count];
            }
            else
            {
                transforms1 = new Matrix[m.Bones.Count];
            }
        }


        /// <summary>
        /// Loads every HUD texture and font and builds the projection, the half-float shadow target
        /// and its blur. It must run before any draw call, because all of them read fields set
        /// here.
        /// </summary>
        public void initialize(GraphicsDevice dev, ContentManager Content, SpriteBatch sb)
        {
            float ar = (float)windowWidth / windowHeight;
            this.Content = Content;
            points2 = Content.Load<Texture2D>("punto2");
            points3 = Content.Load<Texture2D>("punto3");
            points5 = Content.Load<Texture2D>("punto5");
            pointScoredBackground = Content.Load<Texture2D>("cartel_puntos_round");
            roundStartBackground = Content.Load<Texture2D>("fondo_round");
            vsStartBackground = Content.Load<Texture2D>("fondo_vs");
            drawMatchBackground = Content.Load<Texture2D>("cartelDrawMatch");
            tiebreakBackground = Content.Load<Texture2D>("tiebreak");
            winnerBackground = Content.Load<Texture2D>("winner");
            gamertagFont = Content.Load<SpriteFont>("GamerTagFont");

            roundNumbers = new Texture2D[10];
            pointNumbers = new Texture2D[10];
            for (int i = 0; i < 10; i++)
            {
                // Each loop pass loads the digit-i image for both sets, giving ten entries in each
                // array.
                pointNumbers[i] = Content.Load<Texture2D>("ag"+i);
                roundNumbers[i] = Content.Load<Texture2D>("r" + i);
            }

            // 45° vertical field of view with the 16:9 aspect ratio, and near and far planes at 1
            // and 1000 world units.
            this.projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), ar, 1.0f, 1000 /*camera.FarClipPlane*/);
            device = dev;

            device.PresentationParameters.MultiSampleCount = 4;

            //load font
            gameFont = Content.Load<SpriteFont>("gamefont");

            this.spriteBatch = sb;
            // Two 16-bit float channels per texel. The blur is given the same format so its output
            // can replace shadowMap directly.
            SurfaceFormat shadowMapFormat = SurfaceFormat.HalfVector2;
            shadowRenderTarget = new RenderTarget2D(device, shadowMapWidthHeight, shadowMapWidthHeight, false, SurfaceFormat.HalfVector2, DepthFormat.Depth24);
            mBlur = new BlurComponent(Content, device);
            //set the blur filter dimensions to our shadow map dimensions
            mBlur.Dims = shadowMapWidthHeight;
            //set the blur component's textures' format to the format
            //  we're using for the shadow map
            mBlur.Format = shadowMapFormat;
            mBlur.LoadContent();

        }
        /// <summary>
        /// Creates the instance on first access and returns the same object after that.
        /// </summary>
        public static GraphicsManager Instance
        {
            get
            {
                if (instance == null)
                { instance = new GraphicsManager(); }
                return instance;
            }
        }

        #region Setup Methods
        //this should be called for each frame that we want to create a shadow map.

        public void startShadowMap()
        {
            // SpriteBatch passes earlier in the frame change blend and depth state, so opaque
            // drawing with depth testing is restored before depth is written into the map.
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            this.lightViewProjection = this.CreateLightViewProjectionMatrix();
            device.SetRenderTarget(shadowRenderTarget);
            device.Clear(Color.Black);
            creatingShadowMap = true;
        }


        /// <summary>
        /// Must follow the shadow-writing draws. The target is unbound first so its contents can be
        /// used as a texture, and shadowMap then ends up pointing at the blurred copy.
        /// </summary>
        public void finishShadowMap()
        {
            //free up our target
            device.SetRenderTarget(null);
            shadowMap = shadowRenderTarget;
            this.blurShadowMap();
            creatingShadowMap = false;
            device.Clear(Color.Black);
        }

        /// <summary>
        /// Feeds the raw map to the blur and swaps shadowMap to the blur's output. Blend and depth
        /// state are reset afterwards so the following 3D pass draws opaque with depth.
        /// </summary>
        private void blurShadowMap()
        {
            //set the input of the blur to be the shadow map we just created
            mBlur.InputTexture = shadowMap;
            //perform the blur
            mBlur.Draw();
            shadowMap = mBlur.OutputRT;
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.Clear(Color.Black);
        }
        #endregion

        #region Draw Methods

        /// <summary>
        /// Draws a static model scaled by SCALE_FACTOR with the named effect technique. ShadowMap
        /// is bound only for "DrawWithShadowMap"; any other technique, such as the shadow-writing
        /// one, leaves that parameter as it was.
        /// </summary>
        public void DrawModel(Model model, string technique, Matrix world)
        {
            //scale/shrink model 
            world *= Matrix.CreateScale(SCALE_FACTOR);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {

                    effect.CurrentTechnique = effect.Techniques[technique];
                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(projection);
                    effect.Parameters["LightDirection"].SetValue(lightDir);
                    //set the light's view projection matrix
                    effect.Parameters["LightViewProj"].SetValue(lightViewProjection);
                    if (technique == "DrawWithShadowMap")
                    {
                        effect.Parameters["ShadowMap"].SetValue(shadowMap);
                    }
                    effect.Parameters["attLightPos"].SetValue(new Vector4(Disc.Instance.position*SCALE_FACTOR,0));
                    effect.Parameters["attLightColor"].SetValue(new Vector4(.3f, .3f, .3f, 0));
                    effect.Parameters["attLightRange"].SetValue(10f);
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Same parameter setup as DrawModel except the world matrix is used unscaled.
        /// </summary>
        public void DrawFirstFence(Model model, string technique, Matrix world)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {

                    effect.CurrentTechnique = effect.Techniques[technique];
                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(projection);
                    effect.Parameters["LightDirection"].SetValue(lightDir);
                    //set the light's view projection matrix
                    effect.Parameters["LightViewProj"].SetValue(lightViewProjection);
                    if (technique == "DrawWithShadowMap")
                    {
                        effect.Parameters["ShadowMap"].SetValue(shadowMap);
                    }
                    effect.Parameters["attLightPos"].SetValue(new Vector4(Disc.Instance.position * SCALE_FACTOR, 0));
                    effect.Parameters["attLightColor"].SetValue(new Vector4(.3f, .3f, .3f, 0));
                    effect.Parameters["attLightRange"].SetValue(10f);
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Sets only World and draws. Technique, camera, light and shadow parameters stay as the
        /// last call left them on these same effect instances, so DrawFirstFence must run first
        /// with this model for the frame.
        /// </summary>
        public void DrawNextFence(Model model, Matrix world)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["World"].SetValue(world);
                }
                mesh.Draw();
            }
        }

        //draw any non skinned model with a normal map
        public void DrawModelWithNormalMap(Model model, Matrix world,GameTime gameTime)
        {
            // Advances the orbit by real elapsed time at 0.5 rad/s, so the speed does not depend
            // on frame rate.
            bool shouldRotateLights = true;

            if (shouldRotateLights)
            {
                lightRotation += (float)gameTime.ElapsedGameTime.TotalSeconds * LightRotationSpeed;
            }
            Matrix rotationMatrix = Matrix.CreateRotationY(lightRotation);
            Vector3 translation = new Vector3(LightRotationRadius, LightHeight, 0.0f);

            Vector3 newTranslation = Vector3.Transform(translation, rotationMatrix);
            translation = Vector3.Transform(translation, rotationMatrix);

            //scale/shrink model 
            world *= Matrix.CreateScale(SCALE_FACTOR);
            //set effect params
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // No technique is chosen here, so each effect draws with its current
                    // technique. ShadowMap is bound every time, and the orbiting point goes in as
                    // LightPosition rather than a direction.
                    effect.Parameters["LightColor"].SetValue(lightColor);
                    effect.Parameters["AmbientLightColor"].SetValue(ambientLightColor);
                    effect.Parameters["Shininess"].SetValue(shininess);
                    effect.Parameters["SpecularPower"].SetValue(specularPower);
                   
                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(projection);
                    effect.Parameters["LightPosition"].SetValue(newTranslation);
                    effect.Parameters["LightViewProj"].SetValue(lightViewProjection);
                    effect.Parameters["ShadowMap"].SetValue(shadowMap);

                    effect.Parameters["attLightPos"].SetValue(new Vector4(Disc.Instance.position * SCALE_FACTOR, 0));
                    effect.Parameters["attLightColor"].SetValue(new Vector4(.3f, .3f, .3f, 0));
                    effect.Parameters["attLightRange"].SetValue(10f);
                }
                mesh.Draw();
            }
        }
        /// <summary>
        /// Moves the orbit a fixed 0.008 rad per call, so speed depends on how often it is called.
        /// It writes the shared lightPosition and lightDir fields, which
        /// CreateLightViewProjectionMatrix then reads and overwrites.
        /// </summary>
        private void updateLights()
        {
            bool shouldRotateLights = true;

            if (shouldRotateLights)
            {
                lightRotation += 0.0080f;
            }
            Matrix rotationMatrix = Matrix.CreateRotationY(lightRotation);

            lightPosition = new Vector3(LightRotationRadius, LightHeight, 0.0f);
            lightPosition = Vector3.Transform(lightPosition, rotationMatrix);

            //calc light direction here
            lightDir = -lightPosition;
            lightDir.Normalize();

            CreateLightViewProjectionMatrix();

        }

        //draw a skinned model with a normal map
        public void DrawCharacter(Character player, string technique, Matrix world)
        {
            Matrix[] transforms;
            if (player.playerNumber == 0)
            {
                transforms = transforms0;
            }
            else
            {
                transforms = transforms1;
            }
            if (ingame)
            {
                //scale/shrink model 
                world *= Matrix.CreateScale(SCALE_FACTOR);
            }

            Model model = player.model;
            model.CopyAbsoluteBoneTransformsTo(transforms);
            Matrix[] bones = player.clipPlayer.GetSkinTransforms();

            //hide the test model if there is an error loading, otherwise it remains in the same place
            try
            {
                foreach (ModelMesh mesh in player.model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        // View receives the combined world-view matrix, while World receives the
                        // world matrix on its own.
                        Matrix viewMatrix = world * view;
                        effect.CurrentTechnique = effect.Techniques[technique];

                        effect.Parameters["Bones"].SetValue(bones);
                        effect.Parameters["View"].SetValue(viewMatrix);
                        effect.Parameters["Projection"].SetValue(projection);
                        //set the light's view projection matrix
                        effect.Parameters["LightViewProj"].SetValue(lightViewProjection);
                        effect.Parameters["World"].SetValue(world);
                        effect.Parameters["LightDirection"].SetValue(lightDir);

                        // Here the test is the reverse of DrawModel's: ShadowMap is bound for
                        // every technique except "CreateShadowMap".
                        if (technique != "CreateShadowMap")
                        {
                            effect.Parameters["ShadowMap"].SetValue(shadowMap);
                        }
                        effect.Parameters["attLightPos"].SetValue(new Vector4(Disc.Instance.position * SCALE_FACTOR, 0));
                        effect.Parameters["attLightColor"].SetValue(new Vector4(.3f, .3f, .3f, 0));
                        effect.Parameters["attLightRange"].SetValue(10f);
                    }
                    mesh.Draw();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the current shadowMap, blurred if finishShadowMap has run, as a 128×128
        /// point-sampled thumbnail in the top-left corner.
        /// </summary>
        public void DrawShadowMapToScreen()
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, device.RasterizerState);
            spriteBatch.Draw(shadowMap, new Rectangle(0, 0, 128, 128), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Only refreshes the camera view and frustum; it has no effect on lightViewProjection
        /// until the next startShadowMap.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            UpdateCameraShadowMap(gameTime);
        }
        #endregion

        #region Private Methods

        private void UpdateCameraShadowMap(GameTime gameTime)
        {
            // Normalizing changes only the current field, because setCamera copied the preset by
            // value.
            cameraForward.Normalize();

            view = Matrix.CreateLookAt(cameraPosition, cameraPosition + cameraForward, Vector3.Up);
            cameraFrustum.Matrix = view * projection;
        }

        /// <summary>
        /// Approximates the light frustum from what the camera sees for ShadowMapping
        /// </summary>
        /// <returns>A matrix of the view projection of the lightSource (Orthographic)</returns>
        private Matrix CreateLightViewProjectionMatrix()
        {
            // Matrix with that will rotate in points the direction of the light
            Matrix lightRotation = Matrix.CreateLookAt(Vector3.Zero, -lightDir, Vector3.Up);

            // Get the corners of the frustum
            Vector3[] frustumCorners = cameraFrustum.GetCorners();

            // Transform the positions of the corners into the direction of the light
            for (int i = 0; i < frustumCorners.Length; i++)
            {
                frustumCorners[i] = Vector3.Transform(frustumCorners[i], lightRotation);
            }

            float buffer = 65.0f;
            frustumCorners[0] = new Vector3(-buffer, -buffer, -buffer);
            frustumCorners[1] = new Vector3(-buffer, -buffer, buffer);
            frustumCorners[2] = new Vector3(-buffer, buffer, -buffer);
            frustumCorners[3] = new Vector3(-buffer, buffer, buffer);
            frustumCorners[4] = new Vector3(buffer, -buffer, -buffer);
            frustumCorners[5] = new Vector3(buffer, -buffer, buffer);
            frustumCorners[6] = new Vector3(buffer, buffer, -buffer);
            frustumCorners[7] = new Vector3(buffer, buffer, buffer);

            float lightWidth = 110;
            float lightHeight = 75;
            float lightDepth = -260;
            // Only this last set of corners decides the box, so it is always X ±110, Y ±75 and Z
            // from -60 to 200, whatever the camera frustum is.
            float startDepth = 200;
            frustumCorners[0] = new Vector3(-lightWidth, -lightHeight, startDepth);
            frustumCorners[1] = new Vector3(-lightWidth,-lightHeight, startDepth+ lightDepth);
            frustumCorners[2] = new Vector3(-lightWidth, lightHeight, startDepth);
            frustumCorners[3] = new Vector3(-lightWidth, lightHeight, startDepth+lightDepth);
            frustumCorners[4] = new Vector3(lightWidth, -lightHeight, startDepth);
            frustumCorners[5] = new Vector3(lightWidth, -lightHeight, startDepth+lightDepth);
            frustumCorners[6] = new Vector3(lightWidth, lightHeight, startDepth);
            frustumCorners[7] = new Vector3(lightWidth, lightHeight, startDepth+lightDepth);

            // Create an axis-aligned bounding box with the new position of the frustum corners
            BoundingBox lightBox = BoundingBox.CreateFromPoints(frustumCorners);

            // The corners were transformed into the direction of the light. To create the orthographic projection
            // and then create the shadow map, we have to calculate the position of the light and then transform
            // the position back into world space

            // First calculate the position of the Lightsource via the Center of the Bounding Box
            Vector3 boxSize = lightBox.Max - lightBox.Min;
            // With that box, the size is (220,150,260) and the centre is (0,0,70). Z is then moved
            // to Min.Z, so the light-space position is (0,0,-60) before being rotated back into
            // world space.
            Vector3 halfBoxSize = boxSize * 0.5f;
            lightPosition = lightBox.Min + halfBoxSize;
            lightPosition.Z = lightBox.Min.Z;

            // transform it back into world space
            lightPosition = Vector3.Transform(lightPosition, Matrix.Invert(lightRotation));

            // Create the View Matrix of the lightsource -> Here we use the calculated position quite often
            Matrix lightView = Matrix.CreateLookAt(lightPosition, lightPosition - lightDir, Vector3.Up);

            // Create the orthographic projection of the light based on the dimensions of the Bounding Box
            Matrix lightProjection = Matrix.CreateOrthographic(boxSize.X, boxSize.Y, -120,0);

            return lightView * lightProjection;
        }

        #endregion

        #region Draw UI

        /// <summary>
        /// Each array needs at least two entries: index 0 draws green on the left, index 1 blue on
        /// the right. A round count appears only when it is above zero.
        /// </summary>
        public void DrawScores(string[] names, int[] scores, int[] roundsWon)
        {
            //show scores
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.DrawString(gameFont, names[0] + " " + scores[0], new Vector2(50, 50), Color.Green);
            if (roundsWon[0] > 0)
            {
                spriteBatch.DrawString(gameFont, roundsWon[0] + " round", new Vector2(175, 25), Color.LightGreen);
            }


            spriteBatch.DrawString(gameFont, names[1] + " " + scores[1], new Vector2(1105,50),Color.Blue);
            if (roundsWon[1] > 0)
            {
                spriteBatch.DrawString(gameFont, roundsWon[1] + " round", new Vector2(930, 25), Color.LightBlue);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// 0 shows "START"; any other value is printed as the number, near the screen centre.
        /// </summary>
        public void DrawCountDown(int n)
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.DrawString(gameFont, (n == 0) ? "START" : "" + n, new Vector2(630, 360), Color.Red);
            spriteBatch.End();
        }

        /// <summary>
        /// player 1 puts the points badge at the left (50,300), any other value at the right
        /// (980,300). Only 2, 3 and 5 have badges, so other non-zero values draw no badge.
        /// </summary>
        public void DrawPointScored(int player, int points, bool showTotal, bool showOld)
        {
            //draw point label depending on the points variable
            Vector2 ptsPos;
            if (player == 1)
            {
                ptsPos = new Vector2(50, 300);
            }
            else
            {
                ptsPos = new Vector2(980, 300);
            }
            Vector2 pos = new Vector2(428, 288);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            if (points != 0)
            {
                if (points == 2)
                {
                    spriteBatch.Draw(points2, ptsPos, Color.White);
                }
                else if (points == 3)
                {
                    spriteBatch.Draw(points3, ptsPos, Color.White);
                }
                else if (points == 5)
                {
                    spriteBatch.Draw(points5, ptsPos, Color.White);
                }
            }
            if (showTotal)
            {
                GameManager game = GameManager.Instance;
                spriteBatch.Draw(pointScoredBackground, pos, Color.White);

                //draw score numbers
                spriteBatch.Draw(pointNumbers[game.scores[0] % 10], pos + new Vector2(128, -43), Color.White);
                spriteBatch.Draw(pointNumbers[(game.scores[0] / 10) % 10], pos + new Vector2(62, -43), Color.White);
                spriteBatch.Draw(pointNumbers[(game.scores[1] / 10) % 10], pos + new Vector2(245, -43), Color.White);
                spriteBatch.Draw(pointNumbers[game.scores[1] % 10], pos + new Vector2(311, -43), Color.White);

                //draw rounds won
                if (!showOld)
                {
                    spriteBatch.Draw(roundNumbers[game.roundsWon[0] % 10], pos + new Vector2(96, 65), Color.White);
                    spriteBatch.Draw(roundNumbers[game.roundsWon[1] % 10], pos + new Vector2(300, 65), Color.White);
                }
                else
                {
                    spriteBatch.Draw(roundNumbers[game.oldRoundsWon[0] % 10], pos + new Vector2(96, 65), Color.White);
                    spriteBatch.Draw(roundNumbers[game.oldRoundsWon[1] % 10], pos + new Vector2(300, 65), Color.White);
                }
            }
            spriteBatch.End();
        }

        /// <summary>
        /// round 0 uses the versus art and draws no round digit. Any set above 3 shows only the
        /// tiebreak sign, with no round or set digits.
        /// </summary>
        public void DrawStartingSet(int round, int set)
        {
            Texture2D background;
            if (round == 0)
            {//show vs background / special art
                background = vsStartBackground;
            }
            else
            {
                background = roundStartBackground;
            }
            Vector2 pos = new Vector2(426, 251);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            //special words for tiebreaker
            if (set > 3)
            {
                spriteBatch.Draw(tiebreakBackground, new Vector2(404, 124), Color.White);
            }
            else
            {
                spriteBatch.Draw(background, pos, Color.White);

                //vs sign doesn't have a round number...
                if (round != 0)
                {
                    spriteBatch.Draw(roundNumbers[round%10], pos + new Vector2(310, 40), Color.White);
                }
                spriteBatch.Draw(roundNumbers[set%10], pos + new Vector2(310, 115), Color.White);
            }
            spriteBatch.End();
        }
        public void DrawDrawRoundMatch()
        {
            // Centres a 354×354 sign: (640−177, 360−177) puts its top-left at (463,183).
            DrawCenteredSign(drawMatchBackground, 354, 354);
        }

        /// <summary>
        /// Local players who are not AI-controlled and have a signed-in profile show its gamertag
        /// instead of playerName. The winner sign is centred at (147,258), and the name sits 80
        /// pixels below the sign's top.
        /// </summary>
        public void DrawWinner(int playerNumber)
        {
            int height = 258;
            int width = 258+15+125;
            Character player = GameManager.Instance.players[playerNumber];
            string playerName = player.playerName;
            if (!player.remotelyControlled && !player.AIControlled)
            {
                if(Gamer.SignedInGamers[player.inputManager.playerIndex]!= null)
                    playerName = Gamer.SignedInGamers[player.inputManager.playerIndex].Gamertag;
            }
            Vector2 strSize = gamertagFont.MeasureString(playerName);
            // Centres the name horizontally: a 200-pixel-wide name gives 640−100 = 540, and it is
            // drawn at x 530.
            width = (windowWidth / 2) - (int)(strSize.X / 2);
            DrawCenteredSign(winnerBackground, 986, 204);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.DrawString(gamertagFont, playerName, new Vector2(width - 10, height + 80), Color.Black);
            spriteBatch.End();
        }

        /// <summary>
        /// The size comes from the caller, not the texture, and uses integer division; a wrong size
        /// puts the sign off centre.
        /// </summary>
        public void DrawCenteredSign(Texture2D t, int width, int height)
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.Draw(t, new Vector2(windowWidth/2-width/2, windowHeight/2-height/2), Color.White);
            spriteBatch.End();
        }

        public void DrawTimer(int time)
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.DrawString(gameFont, "" + time, new Vector2(630, 25), Color.Yellow);
            spriteBatch.End();
        }


        /// <summary>
        /// Animation counter shared by every DrawCharacterLoading call, so drawing both players'
        /// labels in one frame advances it twice.
        /// </summary>
        int numPoints = 0;
        public void DrawDebugInfo()
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            // The network state line appears only once NetworkManager.instance exists; latency and
            // packet timing are always shown.
            if (NetworkManager.instance != null)
            {
                spriteBatch.DrawString(gameFont, "netState="+NetworkManager.instance.currentUpdateType, new Vector2(300, 25), Color.White);
            }

            spriteBatch.DrawString(gameFont, "l=" + latency + " || TBP=" + timeBetweenPackets, new Vector2(700, 25), Color.White);
            
            spriteBatch.End();
        }

        public void DrawString(string s)
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.DrawString(gameFont, s, new Vector2(630, 300), Color.Yellow);
            spriteBatch.End();
        }

        /// <summary>
        /// Centred horizontally at a fixed y of 610, using the measured string width.
        /// </summary>
        public void DrawNetworkMessage(string s)
        {
            int height = 610;
            Vector2 strSize = gameFont.MeasureString(s);
            int width = (windowWidth / 2) - (int)(strSize.X / 2);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.DrawString(gameFont, s, new Vector2(width, height), Color.Red);
            spriteBatch.End();
        }
        public void DrawNetworkErrorMessage(string s)
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.DrawString(gameFont, s, new Vector2(0, 550), Color.Red);
            spriteBatch.End();
        }

        public void DrawCharacterLoading(int playerNumber)
        {
            // Cycles through 0–39, and each ten calls add one dot: numPoints 25 gives "Loading..".
            // Player 1's label goes at x 1000, any other player at x 200.
            numPoints++;
            if (numPoints >= 40)
            {
                numPoints = 0;
            }
            
            string str = "Loading";
            for (int i = 0; i < numPoints / 10; i++)
            {
                str+=".";
            }
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            int ex = 200;
            if (playerNumber == 1)
            {
                ex = 1000;
            }
            spriteBatch.DrawString(gameFont, str, new Vector2(ex, 600), Color.LightGray);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws a background stretched over the current device viewport.  
        /// </summary>
        /// <param name="tex">The background texture to use</param>
        /// <param name="fade">A value from 0-255 used as the brightness of the texture tint</param>
        public void DrawBackground(Texture2D tex, byte fade)
        {
            Viewport vp = device.Viewport;
            Rectangle bounds = new Rectangle(0, 0, vp.Width, vp.Height);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.Draw(tex, bounds, new Color(fade,fade,fade));
            spriteBatch.End();
        }

        /// <summary>
        /// Copies a preset into the current camera; the view changes on the next Update.
        /// </summary>
        public void setCamera(bool ingame)
        {
            if (ingame)
            {
                cameraForward = GAME_cameraForward;
                cameraPosition = GAME_cameraPosition;
            }
            else
            {
                cameraForward = SELECT_cameraForward;
                cameraPosition = SELECT_cameraPosition;
            }
        }
        #endregion
    }
}
