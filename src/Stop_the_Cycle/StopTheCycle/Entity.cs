/*
 * Models one plant, building or nuke fanned out around a pivot below the screen. The constructor
 * picks a random angle and height offset, Update rolls a random death and drives the fade-in and
 * fade-out, CheckClick hit-tests the rotated sprite, and DoSpawningForType adds new instances at a
 * rate scaled by time. Each instance lives in Game1.entities at the index of its Type and removes
 * itself from that list once it has fully faded. The three static tables use the same index, and
 * an entity can only be built after Game1 has filled entityTextures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace StopTheCycle
{
    public class Entity
    {
        public enum Type
        {
            Grass,
            Shrub,
            Tree,
            Hut,
            Skyscraper,
            Nuke,
            Max
        }

        /// <summary>
        /// Mean scaled seconds between spawns per Type, e.g. grass at 0.05 spawns about 20 per
        /// scaled second.
        /// </summary>
        public static float[] averageSpawnTimes = { 0.05f, 1f, 1.25f, 2f, 1f, 1f };
        /// <summary>
        /// Mean scaled lifetime per Type; the nuke's tiny value gives a death chance above 1, so it
        /// dies on its first Update and only shows its fade-out.
        /// </summary>
        public static float[] averageLifeTimes = { 5f, 5f, 10f, 10f, 10f, 0.0001f };
        /// <summary>
        /// Largest random sink of the base toward the pivot per Type; a larger offset draws the
        /// sprite lower.
        /// </summary>
        public static float[] maxOffset = { 3f, 3f, 20f, 3f, 150f, 10f };
        private static Random rand = new Random();

        public float rotation;
        public float transparency = 1f;
        public Type type;
        public float offset;
        public bool isAlive = true;
        public bool isFadingin = true;
        public bool mirrored;

        private int width;
        private int height;
        public float fadeTime;


        public Entity(Type type)
        {
            // Calculate spawn location using a blancing act
            rotation = (float)rand.NextDouble();
            rotation = rotation * 2f - 1f;
            float otherRot = (float)rand.NextDouble();
            otherRot = otherRot * 2f - 1f;
            rotation = (rotation + otherRot) / 2f;

            if (type == Type.Skyscraper)
            {
                rotation = rotation * 0.66f; // Make skyscrapers 33% less wide because they look better this way
            }

            offset = (float)rand.NextDouble() * maxOffset[(int)type];
            fadeTime = 0.25f;
            transparency = 0f;



            // A nuke starts opaque at a fixed offset, fades out over 0.5 s, and removes every
            // lower-type entity whose rotation is within 0.5 of its own.
            if (type == Type.Nuke)
            {
                offset = 37f;
                fadeTime = 0.5f;
                transparency = 1;
                isFadingin = false;
                for (int i = 0; i < (int)Type.Nuke; i++)
                {
                    List<Entity> list = Game1.entities[i];
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (Math.Abs(list[j].rotation - rotation) <= 1f / 2f)
                        {
                            list.RemoveAt(j);
                            // Step back so the element that slid into slot j is checked too.
                            j--;
                        }
                    }
                }
            }

            width = Game1.entityTextures[(int)type].Width;
            height = Game1.entityTextures[(int)type].Height;
            mirrored = rand.Next(2) == 0; // Half chance of being mirrored
            this.type = type;
        }

        public void Update(float deltaT)
        {
            // Check if death occurs
            if (rand.NextDouble() <= deltaT * Game1.currentTimeMultiplier / averageLifeTimes[(int)type])
            {
                isAlive = false;
            }

            if (!isAlive)
            {
                transparency -= deltaT / fadeTime;
                if (transparency <= 0f)
                {
                    // Removing here is allowed because Game1.Update iterates a copy of each list.
                    Game1.entities[(int)type].Remove(this);
                }
            }
            else if (isFadingin)
            {
                transparency = Math.Min(1f, transparency + deltaT / fadeTime);
                if (transparency >= 1f)
                {
                    isFadingin = false;
                }
            }
        }

        public bool CheckClick(int xPos, int yPos)
        {
            if (!isAlive || isFadingin) return false;

            // Rebuilds the sprite's centre line with Game1.Draw's geometry: the base sits 1436 -
            // offset above the pivot (640, 2020) and the top height pixels further, both turned by
            // half the rotation.
            Vector2 root = new Vector2(0, -(1436f - offset)); // Grass bottom left
            Vector2 top = new Vector2(0, -(1436 + height - offset)); // Grass top left
            Matrix rotMatrix = Matrix.CreateFromAxisAngle(Vector3.Backward, rotation / 2);
            root = Vector2.Transform(root, rotMatrix);
            top = Vector2.Transform(top, rotMatrix);
            root = root + new Vector2(640, 2020);
            top = top + new Vector2(640, 2020);

            Vector2 mouse = new Vector2(xPos, yPos);

            Vector2 axis = mouse - root;
            Vector2 desiredAxis = top - root;
            float lenDesired = desiredAxis.Length();
            Vector2 normalDesired = desiredAxis / lenDesired;

            // Distance of the mouse along the line; outside 0 to its length the click misses below
            // the base or above the top.
            float distRoot = Vector2.Dot(axis, normalDesired);

            if (distRoot < 0 || distRoot > lenDesired)
            {
                return false;
            }

            Vector2 onLine = distRoot * normalDesired;

            if ((axis - onLine).Length() <= width / 2)
            {
                isAlive = false;
                return true;
            }

            return false;
        }


        public static bool DoSpawningForType(Type type)
        {
            // Expected spawns this frame; the whole part spawns for certain and the rest is a
            // probability, e.g. 13.33 spawns 13 plus one more with chance 0.33.
            float spawnTime = Game1.deltaT * Game1.currentTimeMultiplier / averageSpawnTimes[(int)type];
            bool result = false;
            while (spawnTime > 1f)
            {
                Game1.entities[(int)type].Add(new Entity(type));
                spawnTime--;
                result = true;
            }

            if (rand.NextDouble() <= spawnTime)
            {
                Game1.entities[(int)type].Add(new Entity(type));
                result = true;
            }

            return result;
        }

        public bool isInBoundingBox()
        {
            return false;
        }
    }
}
