/*
 * Runs the game loop for one scene in which grass, shrubs, trees, huts, skyscrapers and nukes grow
 * in a repeating cycle of stages. Update advances every entity, handles clicks and the
 * scroll-wheel time multiplier, spawns by stage, then moves the state machine on once the stage's
 * condition has held for a randomized span of scaled time, which EnterState sets. The entity
 * lists, textures, frame time and multiplier are static fields that Entity reads, and Entity adds
 * to and removes from those lists. Draw composes sky, entities, ground and vignette into an
 * off-screen target, runs it through a post effect, then adds the flash, speed bar and text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace StopTheCycle
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public const int SCREEN_WIDTH = 640 * 2;
        public const int SCREEN_HEIGHT = 360 * 2;
        private const bool FULL_SCREEN = true;

        /// <summary>
        /// Stage of the cycle; Update moves it forward or back through EnterState.
        /// </summary>
        public static State currentState = State.Nothing;
        /// <summary>
        /// Scaled seconds the current stage's condition has held without a break.
        /// </summary>
        public static float timeThisState = 0;
        public static float neededTimeThisState = 0;
        /// <summary>
        /// Scales spawning, death and stage progress; at 0 all of these stop while fades keep
        /// running in real time.
        /// </summary>
        public static float currentTimeMultiplier = 40f;
        public static float maxMultiplierTime = 40f;
        public static float minMultiplierTime = 0f;
        public static bool incrementStateCounter = false;

        /// <summary>
        /// Set by a click in the fixed box tested in Update; stops spawning and stage progress and
        /// shows the end screen until YES is picked.
        /// </summary>
        private bool sunDestroyed = false;
        private float timeSinceSunDestroyed = 0;
        private bool hasStartedGame = false;
        private float timeSinceGameStart = 0;
        private float timeSinceGameLaunch = 0;
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Texture2D atmosphereTex;
        Texture2D grassTex;
        Texture2D groundTex;
        Texture2D groundLivingTex;
        Texture2D hutTex;
        Texture2D nukeTex;
        Texture2D shrubTex;
        Texture2D skyTex;
        Texture2D skyscraperTex;
        Texture2D treeTex;
        Texture2D vignetteTex;
        Texture2D nukeOverlayTex;
        Song song;
        /// <summary>
        /// Becomes false on replay, after which the atmosphere, ground and text fade in from black.
        /// </summary>
        private bool firstGameLaunch = true;

        Random rand = new Random();

        /// <summary>
        /// Order matters: spawning uses &gt;= comparisons, and the stage after Nukes wraps to
        /// Nothing because Max is the modulus.
        /// </summary>
        public enum State
        {
            Nothing,
            GrassGrowing,
            TallGrassGrowing,
            ShrubsGrowing,
            TreesGrowing,
            Huts,
            Skyscrapers,
            Nukes,
            Max
        }

        public static Texture2D[] entityTextures;
        MouseState lastMouseState;

        public static List<List<Entity>> entities; // Order and index matched with Entity.Type
        public static float deltaT; // Stored so we can work with spawn rates

        private SpriteFont smallFont;
        private SpriteFont bigFont;


        RenderTarget2D sceneTarget;
        Effect postEffect;
        /// <summary>
        /// Screen blend: source plus destination times (1 - source), which can only brighten.
        /// </summary>
        BlendState screenBlend = new BlendState { ColorSourceBlend = Blend.One, AlphaSourceBlend = Blend.One, ColorDestinationBlend = Blend.InverseSourceColor, AlphaDestinationBlend = Blend.InverseSourceColor };
        /// <summary>
        /// Multiply blend: destination times source colour, which can only darken.
        /// </summary>
        BlendState multiplyBlend = new BlendState { ColorSourceBlend = Blend.Zero, AlphaSourceBlend = Blend.Zero, ColorDestinationBlend = Blend.SourceColor, AlphaDestinationBlend = Blend.SourceColor };
        /// <summary>
        /// Both start high so the speed bar and nuke flash stay hidden at launch.
        /// </summary>
        private float timeSinceSpeedChange = 10;
        private float timeSinceNuke = 10;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            graphics.PreferredBackBufferWidth = SCREEN_WIDTH;
            graphics.PreferredBackBufferHeight = SCREEN_HEIGHT;
            graphics.IsFullScreen = FULL_SCREEN;
            graphics.ApplyChanges();

            // Allowed before the lists exist because only the Nukes branch of EnterState touches
            // entities.
            EnterState(State.Nothing);

            entities = new List<List<Entity>>();
            for (int i = 0; i < (int)Entity.Type.Max; i++)
            {
                entities.Add(new List<Entity>());
            }

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            atmosphereTex = Content.Load<Texture2D>("atmosphere");
            grassTex = Content.Load<Texture2D>("grass");
            groundTex = Content.Load<Texture2D>("ground");
            groundLivingTex = Content.Load<Texture2D>("groundliving");
            hutTex = Content.Load<Texture2D>("hut");
            nukeTex = Content.Load<Texture2D>("nuke");
            shrubTex = Content.Load<Texture2D>("shrub");
            skyTex = Content.Load<Texture2D>("sky");
            skyscraperTex = Content.Load<Texture2D>("skyscraper");
            treeTex = Content.Load<Texture2D>("tree");
            vignetteTex = Content.Load<Texture2D>("vignette");

            nukeOverlayTex = Content.Load<Texture2D>("nukeOverlay");

            smallFont = Content.Load<SpriteFont>("smalltext");
            bigFont = Content.Load<SpriteFont>("bigtext");

            postEffect = Content.Load<Effect>("Post");

            song = Content.Load<Song>("song");
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(song);

            // The scene is drawn here at back-buffer size so Draw can pass it through the post
            // effect.
            sceneTarget = new RenderTarget2D(GraphicsDevice, SCREEN_WIDTH, SCREEN_HEIGHT, false, SurfaceFormat.Color, DepthFormat.None);

            // Indexed by Entity.Type; Entity's constructor reads this, so no entity may be created
            // before LoadContent.
            entityTextures = new Texture2D[(int)Entity.Type.Max];
            entityTextures[(int)Entity.Type.Grass] = grassTex;
            entityTextures[(int)Entity.Type.Shrub] = shrubTex;
            entityTextures[(int)Entity.Type.Tree] = treeTex;
            entityTextures[(int)Entity.Type.Hut] = hutTex;
            entityTextures[(int)Entity.Type.Skyscraper] = skyscraperTex;
            entityTextures[(int)Entity.Type.Nuke] = nukeTex;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            // Real seconds since the last frame; Entity reads it when spawning.
            deltaT = (float)gameTime.ElapsedGameTime.TotalSeconds;

            bool complete = true;
            MouseState mState = Mouse.GetState();
            foreach (List<Entity> el in entities)
            {
                // Iterate a copy because Entity.Update removes fully faded entities from the live
                // list.
                List<Entity> entityList = new List<Entity>(el);
                foreach (Entity e in entityList)
                {
                    e.Update(deltaT);
                }
            }

            // A click is the frame the left button is released after being pressed in the previous
            // frame.
            if (mState.LeftButton == ButtonState.Released && lastMouseState.LeftButton == ButtonState.Pressed)
            {
                bool clicked = false;

                // These generic Reverse calls are LINQ's, yielding a reversed sequence without
                // reordering the stored lists, so later types and newer entities are tested first
                // and at most one entity is hit per click.
                foreach (List<Entity> el in entities.Reverse<List<Entity>>()) // Go through the reverse as the largest first looks like best compromise
                {
                    foreach (Entity e in el.Reverse<Entity>())
                    {
                        clicked = e.CheckClick(mState.X, mState.Y);
                        if (clicked)
                        {
                            break;
                        }
                    }
                    if (clicked)
                    {
                        break;
                    }
                }


                // A click in this fixed box kills every entity at once; they then fade out as
                // Update keeps running.
                if (!sunDestroyed && mState.X >= 618 && mState.X <= 654 && mState.Y >= 154 && mState.Y <= 189)
                {
                    sunDestroyed = true;
                    foreach (List<Entity> el in entities)
                    {
                        foreach (Entity e in el)
                        {
                            e.isAlive = false;
                        }
                    }
                    timeSinceSunDestroyed = 0;
                }

                // Answers count only from 4.6 s, once PLAY AGAIN has mostly faded in; YES spans x
                // 540 to 640 and NO 640 to 740 in the row y 400 to 460.
                if (sunDestroyed && timeSinceSunDestroyed >= 4.6f && mState.Y > 400 && mState.Y < 460)
                {
                    if (mState.X < 640 && mState.X > 640 - 100)
                    {
                        // Yes
                        EnterState(State.Nothing);
                        // Replay restarts the launch timers so the title and fade-ins play again,
                        // and restores full speed.
                        timeSinceGameLaunch = 0;
                        timeSinceGameStart = 0;
                        sunDestroyed = false;
                        timeSinceSunDestroyed = 0;
                        hasStartedGame = false;
                        firstGameLaunch = false;
                        currentTimeMultiplier = maxMultiplierTime;
                    }
                    else if (mState.X > 640 && mState.X < 640 + 100)
                    {
                        this.Exit();
                    }
                }
            }
            // A standard wheel notch reports 120, so each notch moves the multiplier by 1, e.g. 40
            // down one notch to 39, clamped to 0 to 40; the first scroll also starts the tutorial
            // timer.
            int diff = mState.ScrollWheelValue - lastMouseState.ScrollWheelValue;
            if (diff != 0)
            {
                currentTimeMultiplier = Math.Min(Math.Max(currentTimeMultiplier + diff / 120f, minMultiplierTime), maxMultiplierTime);
                timeSinceSpeedChange = 0;
                hasStartedGame = true;
            }

            lastMouseState = mState;

            if (sunDestroyed)
            {
                timeSinceSunDestroyed += deltaT;
            }
            if (hasStartedGame)
            {
                timeSinceGameStart += deltaT;
            }
            timeSinceNuke += deltaT;
            timeSinceSpeedChange += deltaT;
            timeSinceGameLaunch += deltaT;

            // Spawning and stage progress halt once the box has been clicked.
            if (!sunDestroyed)
            {
                // Grass, shrubs and trees keep spawning in every later stage up to Skyscrapers,
                // while huts and skyscrapers spawn only in their own stage.
                if (currentState >= State.TallGrassGrowing && currentState != State.Nukes)
                {
                    Entity.DoSpawningForType(Entity.Type.Grass);
                }
                if (currentState >= State.ShrubsGrowing && currentState != State.Nukes)
                {
                    Entity.DoSpawningForType(Entity.Type.Shrub);
                }
                if (currentState >= State.TreesGrowing && currentState != State.Nukes)
                {
                    Entity.DoSpawningForType(Entity.Type.Tree);
                }
                if (currentState == State.Huts)
                {
                    Entity.DoSpawningForType(Entity.Type.Hut);
                }
                if (currentState == State.Skyscrapers)
                {
                    Entity.DoSpawningForType(Entity.Type.Skyscraper);
                }
                // Restart the nuke flash whenever a nuke spawned this frame.
                if (currentState == State.Nukes && Entity.DoSpawningForType(Entity.Type.Nuke))
                {
                    timeSinceNuke = 0;
                }


                // A stage is complete when enough of its own type is alive; losing both its type
                // and the one below falls back, e.g. Huts with no huts or trees returns to
                // ShrubsGrowing. Stages without a case stay complete from the initial true.
                switch (currentState)
                {
                    case State.ShrubsGrowing:
                        complete = (getLivingEntityCount(Entity.Type.Shrub) >= 5);
                        if (getLivingEntityCount(Entity.Type.Grass) == 0 && getLivingEntityCount(Entity.Type.Shrub) == 0)
                        {
                            EnterState(State.TallGrassGrowing);
                        }
                        break;
                    case State.TreesGrowing:
                        complete = (getLivingEntityCount(Entity.Type.Tree) >= 5);
                        if (getLivingEntityCount(Entity.Type.Tree) == 0 && getLivingEntityCount(Entity.Type.Shrub) == 0)
                        {
                            EnterState(State.TallGrassGrowing);
                        }
                        break;
                    case State.Huts:
                        complete = (getLivingEntityCount(Entity.Type.Hut) >= 6);
                        if (getLivingEntityCount(Entity.Type.Hut) == 0 && getLivingEntityCount(Entity.Type.Tree) == 0)
                        {
                            EnterState(State.ShrubsGrowing);
                        }
                        break;
                    case State.Skyscrapers:
                        complete = (getLivingEntityCount(Entity.Type.Skyscraper) >= 10);
                        if (getLivingEntityCount(Entity.Type.Skyscraper) == 0 && getLivingEntityCount(Entity.Type.Hut) == 0)
                        {
                            EnterState(State.TreesGrowing);
                        }
                        break;
                    case State.Nukes:
                        // Its needed time is 0, so as soon as no shrub, tree, hut or skyscraper is
                        // alive, any frame with nonzero speed wraps to Nothing.
                        complete = (getLivingEntityCount(Entity.Type.Skyscraper) == 0 && getLivingEntityCount(Entity.Type.Tree) == 0 && getLivingEntityCount(Entity.Type.Shrub) == 0 && getLivingEntityCount(Entity.Type.Hut) == 0);
                        break;
                    default:
                        break;
                }

                if (complete)
                {
                    // Progress is in scaled time, so slowing time delays the next stage.
                    timeThisState += deltaT * currentTimeMultiplier;
                    if (timeThisState > neededTimeThisState)
                    {
                        // (7 + 1) % 8 takes Nukes back to Nothing.
                        EnterState((State)(((int)currentState + 1) % (int)State.Max));
                    }
                }
                else
                {
                    // Any frame that fails the condition restarts the wait from zero.
                    timeThisState = 0;
                }
            }
            base.Update(gameTime);
        }

        public void EnterState(State state)
        {
            currentState = state;
            timeThisState = 0;
            // Base wait is 5 to 10 scaled seconds; Nothing adds 40, giving 45 to 50, about 1.2
            // real seconds at speed 40, and GrassGrowing adds 10.
            neededTimeThisState = (float)rand.NextDouble() * 5f + 5f;
            if (state == State.Nothing)
            {
                neededTimeThisState += 40;
            }
            else if (state == State.GrassGrowing)
            {
                neededTimeThisState += 10;
            }
            else if (state == State.Nukes)
            {
                // Nukes needs no wait and spawns one nuke right away; its constructor clears
                // entities near its angle.
                neededTimeThisState = 0;
                entities[(int)Entity.Type.Nuke].Add(new Entity(Entity.Type.Nuke));
            }
        }

        /// <summary>
        /// Dying entities stay in the list during their fade, so only living ones are counted.
        /// </summary>
        public int getLivingEntityCount(Entity.Type type)
        {
            int result = 0;
            foreach (Entity e in entities[(int)type])
            {
                if (e.isAlive)
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(sceneTarget);
            GraphicsDevice.Clear(Color.Black);
            // With Immediate sorting the batch applies its states at Begin, so setting the device
            // blend state afterwards switches the following draws to screen blending.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            GraphicsDevice.BlendState = screenBlend;

            spriteBatch.Draw(skyTex, Vector2.Zero, Color.White);
            if (!sunDestroyed)
            {
                if (!firstGameLaunch)
                {
                    // The atmosphere fades in over 0.25 s through its colour, because screen
                    // blending with a source factor of One ignores alpha.
                    float fadeInAtm = Math.Min(1, (timeSinceGameLaunch / 0.25f));
                    spriteBatch.Draw(atmosphereTex, Vector2.Zero, new Color(fadeInAtm, fadeInAtm, fadeInAtm, 1));
                }
                else
                {
                    spriteBatch.Draw(atmosphereTex, Vector2.Zero, Color.White);
                }
            }
            else
            {
                // Fades out over 0.25 s after the box click, then is no longer drawn.
                if (timeSinceSunDestroyed < 0.25f)
                {
                    float fade = 1 - (timeSinceSunDestroyed / 0.25f);
                    spriteBatch.Draw(atmosphereTex, Vector2.Zero, new Color(fade, fade, fade, 1));
                }
            }
            spriteBatch.End();

            // A new batch returns to NonPremultiplied blending for the entities.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

            for (int i = 0; i < entities.Count; i++)
            {
                List<Entity> entElementList = entities[i];
                Texture2D texture = entityTextures[i];
                // Nukes get their own screen-blended batch, which is restarted afterwards so the
                // ground draws normally.
                if (i == (int)Entity.Type.Nuke)
                {
                    spriteBatch.End();
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                    GraphicsDevice.BlendState = screenBlend;
                }
                foreach(Entity entElement in entElementList)
                {
                    Color c = new Color(1f, 1f, 1f, entElement.transparency);
                    if (i == (int)Entity.Type.Nuke)
                    {
                        // Under screen blending a darker colour shows less, so nuke transparency
                        // goes into RGB instead of alpha.
                        c = new Color(entElement.transparency, entElement.transparency, entElement.transparency, 1f);
                    }
                    // Every sprite turns about (640, 2020) below the screen; the origin puts its
                    // base 1436 - offset above that point, and half the rotation is the angle in
                    // radians, matching Entity.CheckClick.
                    spriteBatch.Draw(texture, new Vector2(640, 2020), null, c, entElement.rotation * 0.5f, new Vector2(texture.Width / 2, texture.Height + (1300 + 136) - entElement.offset), 1f, entElement.mirrored ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
                }

                if (i == (int)Entity.Type.Nuke)
                {
                    spriteBatch.End();
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                }
            }

            Color overlay = Color.White;

            // Dims the ground and text and is handed to the post effect; it goes from 1 to 0 over
            // 0.25 s after the box click and from 0 to 1 after a replay.
            float brightness = 1;
            if (sunDestroyed)
            {
                brightness = Math.Max(0, 1 - (timeSinceSunDestroyed / 0.25f));
                overlay = new Color(brightness, brightness, brightness, 1);
            }
            else if (!firstGameLaunch)
            {
                brightness = Math.Min(1, (timeSinceGameLaunch / 0.25f));
                overlay = new Color(brightness, brightness, brightness, 1);
            }

            if (currentState == State.Nothing || currentState == State.Nukes)
            {
                spriteBatch.Draw(groundTex, Vector2.Zero, overlay);
            }
            else if (currentState == State.GrassGrowing)
            {
                spriteBatch.Draw(groundTex, Vector2.Zero, overlay);
                // The living ground fades in with stage progress, e.g. half way through the wait
                // it has alpha 0.5.
                float multiplier = timeThisState / neededTimeThisState;
                spriteBatch.Draw(groundLivingTex, Vector2.Zero, new Color(brightness, brightness, brightness, multiplier));
            }
            else
            {
                spriteBatch.Draw(groundLivingTex, Vector2.Zero, overlay);
            }

            spriteBatch.End();

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

            // Multiply blending lets the vignette only darken the scene.
            GraphicsDevice.BlendState = multiplyBlend;
            spriteBatch.Draw(vignetteTex, Vector2.Zero, Color.White);

            spriteBatch.End();


            // Back to the back buffer, where the finished scene is drawn through the first pass of
            // the Post effect.
            GraphicsDevice.SetRenderTarget(null);

            postEffect.Parameters["t"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
            postEffect.Parameters["brightness"].SetValue(brightness);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            postEffect.CurrentTechnique.Passes[0].Apply();

            spriteBatch.Draw(sceneTarget, Vector2.Zero, Color.White);

            spriteBatch.End();

            if (timeSinceNuke < 1f)
            {
                // The flash fades over 1 s on a square curve, e.g. 0.5 s after a nuke it is at
                // 0.25.
                float nukePow = 1 - (timeSinceNuke / 1f);
                nukePow = nukePow * nukePow;
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                spriteBatch.Draw(nukeOverlayTex, Vector2.Zero, new Color(nukePow, nukePow, nukePow, 1));
                spriteBatch.End();
            }

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

            if (timeSinceSpeedChange < 3f)
            {
                // Opacity starts capped at 0.7 and falls to 0 over 3 s after the last scroll.
                float fade = Math.Min(0.7f, 1f - (timeSinceSpeedChange / 3f));
                string s = "SPEED: ";
                string b = "SPEED: ";
                // One mark per unit, rounded up, e.g. 39.5 gives 40 marks, drawn over a dimmer bar
                // of the full 40.
                for (int i = 0; i < currentTimeMultiplier; i++)
                {
                    s += "I";
                }
                for (int i = 0; i < maxMultiplierTime; i++)
                {
                    b += "I";
                }
                spriteBatch.DrawString(smallFont, b, new Vector2(450, 650), new Color(1, 1, 1, fade * 0.33f * brightness));
                spriteBatch.DrawString(smallFont, s, new Vector2(450, 650), new Color(1, 1, 1, fade * brightness));

            }

            // timeSinceGameStart stays 0 until the first scroll, so the title stays up; it fades
            // in 0.5 to 2.8 s after launch, the hint 4.5 to 6.8 s, and both vanish over 0.5 s once
            // play starts.
            if (timeSinceGameStart < 0.5f)
            {
                float fadeAll = 1f - (timeSinceGameStart / 0.5f);
                float fadeTitle = fadeAll * Math.Max(0f, Math.Min(1f, (timeSinceGameLaunch - 0.5f) / 2.3f));
                float fadeInstruction = fadeAll * Math.Max(0f, Math.Min(1f, (timeSinceGameLaunch - 4.5f) / 2.3f));
                spriteBatch.DrawString(bigFont, "STOP THE CYCLE", new Vector2(300, 300), new Color(1, 1, 1, fadeTitle * 0.6f * brightness));
                spriteBatch.DrawString(smallFont, "USE THE SCROLL WHEEL TO SLOW TIME", new Vector2(355, 400), new Color(1, 1, 1, fadeInstruction * 0.4f * brightness));
            }
            // Tutorial lines fade in over 2.3 s from 5 and 9 s after the first scroll, and both
            // fade out between 15 and 17 s.
            if (timeSinceGameStart > 5f && timeSinceGameStart < 17f)
            {
                float fadeAll = Math.Max(0f, Math.Min(1f, 1f - (timeSinceGameStart - 15f) / 2));
                float fadeInstruction1 = fadeAll * Math.Max(0f, Math.Min(1f, (timeSinceGameStart - 5f) / 2.3f));
                float fadeInstruction2 = fadeAll * Math.Max(0f, Math.Min(1f, (timeSinceGameStart - 9f) / 2.3f));
                spriteBatch.DrawString(smallFont, "CLICK ON OBJECTS TO REMOVE THEM FROM EXISTENCE", new Vector2(232, 340), new Color(1, 1, 1, fadeInstruction1 * 0.4f * brightness));
                spriteBatch.DrawString(smallFont, "YOUR GOAL IS TO STOP THE ENDLESS CYCLE", new Vector2(295, 390), new Color(1, 1, 1, fadeInstruction2 * 0.4f * brightness));
            }
            if (sunDestroyed)
            {
                if (timeSinceSunDestroyed > 2.5f)
                {
                    // End text fades in from 2.5 and 4.5 s after the box click, while Update
                    // accepts answers from 4.6 s.
                    float fadePage1 = Math.Max(0f, Math.Min(1f, (timeSinceSunDestroyed - 2.5f) / 2.3f));
                    float fadePage2 = Math.Max(0f, Math.Min(1f, (timeSinceSunDestroyed - 4.5f) / 2.3f));
                    spriteBatch.DrawString(smallFont, "YOU STOPPED THE CYCLE", new Vector2(456, 250), new Color(1, 1, 1, fadePage1));
                    spriteBatch.DrawString(smallFont, "PLAY AGAIN?", new Vector2(536, 370), new Color(1, 1, 1, fadePage2));
                    // Spaced so YES sits left of x 640 and NO right of it, over the click areas
                    // tested in Update.
                    spriteBatch.DrawString(smallFont, "YES     NO", new Vector2(640 - 77, 420), new Color(1, 1, 1, fadePage2));
                }
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
