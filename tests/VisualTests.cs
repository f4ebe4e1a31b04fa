/*
 * Checks the background pattern setup and manager, the ping-pong colour components, the resolution
 * dropdown and the MinAttribute limits on the manager's sizes. Preset builds
 * BackgroundPatternSetup assets by setting their private fields, optionally with a shifting
 * gradient. Block reads a colour back from a renderer's MaterialPropertyBlock, which is where
 * these tests read the colours that were applied. The shader property IDs are looked up once and
 * shared by every test.
 */
using System.Linq;
using System.Reflection;
using Assets.Game.Scripts.Visual;
using Assets.Utilities.Attributes;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class VisualTests : EngineTest
    {
        /// <summary>
        /// These cached IDs are used both to read property blocks and to read materials directly.
        /// </summary>
        private static readonly int BackgroundColor = Shader.PropertyToID("_BackgroundColor");
        private static readonly int PatternColor = Shader.PropertyToID("_PatternColor");
        private static readonly int PatternVisibility = Shader.PropertyToID("_PatternVisibility");
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int PatternTex = Shader.PropertyToID("_PatternTex");
        private static readonly int ShadowColor = Shader.PropertyToID("_ShadowColor");

        private static readonly Color Red = new Color(1f, 0f, 0f);
        private static readonly Color Blue = new Color(0f, 0f, 1f);

        /// <summary>
        /// Every preset has pattern visibility 1.5, above the 1 the tests expect after applying,
        /// and a blue shadow colour. Passing a gradient turns on shifting at speed 0.1.
        /// </summary>
        private static BackgroundPatternSetup Preset(Color background, Gradient shifting = null)
        {
            BackgroundPatternSetup setup = ScriptableObject.CreateInstance<BackgroundPatternSetup>()
                .Set("_sprite", new Sprite { texture = new Texture() }).Set("_backgroundColor", background).Set("_patternVisibility", 1.5f).Set("_shadowColor", Blue);
            return shifting == null ? setup : setup.Set("_useAndShiftBackgroundGradientOverTime", true).Set("_backgroundGradient", shifting).Set("_backgroundGradientShiftSpeed", 0.1f);
        }

        /// <summary>
        /// Copies the renderer's current property block into a fresh block and reads one colour
        /// from it.
        /// </summary>
        private static Color Block(SpriteRenderer renderer, int id)
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            return block.GetColor(id);
        }

        [Fact]
        public void TheManagerTilesItsRendererAndShiftsTheGradientUntilTheMapPatternIsApplied()
        {
            // A black-to-white gradient makes the shifted colour a grey whose value equals the
            // gradient position.
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(new Color(0f, 0f, 0f), 0f), new GradientColorKey(new Color(1f, 1f, 1f), 1f) }, new[] { new GradientAlphaKey(1f, 0f) });
            var shadow = new Material();
            var puzzleShadow = new Material();
            BackgroundPatternManager manager = Lay(() => GameScenes.Make("Background").AddComponent<BackgroundPatternManager>()
                .Set("_spriteRenderer", GameScenes.MakeSprite("Pattern", null)).Set("_backgroundWithShadow", shadow)
                .Set("_width", 10f).Set("_height", 4f).Set("_default", Preset(Blue)).Set("_map", Preset(Red)));
            var renderer = Object.FindObjectOfType<SpriteRenderer>();
            // The 10 by 4 tile size comes from _width and _height, and the _default preset gives
            // blue before anything is applied.
            Assert.Equal((SpriteDrawMode.Tiled, 10f, 4f), (renderer.drawMode, renderer.size.x, renderer.size.y));
            Near(Blue, Block(renderer, BackgroundColor));

            manager.PuzzleShadowMaterial = puzzleShadow;
            manager.Apply(Preset(Red, gradient));
            // 2.5 s at shift speed 0.1 reaches gradient position 0.25, so the background is grey
            // 0.25. The same colour is written to the shadow material and to PuzzleShadowMaterial.
            EngineHost.RunSeconds(2.5f);
            var expected = new Color(0.25f, 0.25f, 0.25f);
            Near(expected, Block(renderer, BackgroundColor));
            Near(expected, shadow.GetColor(BackgroundColor));
            Near(expected, puzzleShadow.GetColor(BackgroundColor));

            // The map preset is red and is in place after 30 frames. Apply(null) returns to the
            // default blue with no extra frames.
            manager.ApplyMapBackgroundPattern();
            Frames(30);
            Near(Red, Block(renderer, BackgroundColor));
            manager.Apply(null);
            Near(Blue, Block(renderer, BackgroundColor));

            // A second manager is gone within a frame and Instance still returns the first one;
            // the == null check uses Unity's destroyed-object comparison.
            BackgroundPatternManager second = Lay(() => GameScenes.Make("Second").AddComponent<BackgroundPatternManager>());
            Frames(1);
            Assert.True(second == null);
            Assert.Same(manager, BackgroundPatternManager.Instance);

            // With no manager left, Instance makes one that tiles a renderer of its own.
            Object.Destroy(manager.gameObject);
            Frames(1);
            // The new manager tiles its own SpriteRenderer at 20 by 8, not the 10 by 4 set on the
            // destroyed one, and shows the applied preset's sprite.
            BackgroundPatternManager made = BackgroundPatternManager.Instance;
            BackgroundPatternSetup shifting = Preset(Red, gradient);
            made.Apply(shifting);
            Frames(30);
            SpriteRenderer own = made.GetComponent<SpriteRenderer>();
            Assert.Equal((SpriteDrawMode.Tiled, 20f, 8f, shifting.Sprite), (own.drawMode, own.size.x, own.size.y, own.sprite));
        }

        [Fact]
        public void APresetAppliesItsSpriteColoursAndClampedVisibility()
        {
            BackgroundPatternSetup setup = Preset(Red);
            SpriteRenderer plain = Lay(() => GameScenes.MakeSprite("Plain", null));
            SpriteRenderer withShadow = Lay(() => GameScenes.MakeSprite("Shadowed", null));
            var material = new Material();
            var shadowMaterial = new Material();

            // The preset is applied in renderer and material form, each with and without shadow,
            // so all four paths can be compared.
            setup.Apply(plain);
            setup.ApplyWithShadow(withShadow);
            setup.Apply(material);
            setup.ApplyWithShadow(shadowMaterial);

            var block = new MaterialPropertyBlock();
            plain.GetPropertyBlock(block);
            // The plain renderer gets the sprite, its texture as _MainTex, and a visibility
            // clamped from 1.5 to 1.
            Assert.Equal((setup.Sprite, setup.Sprite.texture, 1f), (plain.sprite, block.GetTexture(MainTex), block.GetFloat(PatternVisibility)));
            Near(Red, block.GetColor(BackgroundColor));
            withShadow.GetPropertyBlock(block);
            // The shadowed renderer takes the texture as _PatternTex with no _MainTex, carries 1.5
            // in its colour alpha, and gets the blue shadow colour.
            Assert.Equal((setup.Sprite.texture, null, 1.5f), (block.GetTexture(PatternTex), block.GetTexture(MainTex), withShadow.color.a));
            Near(Blue, block.GetColor(ShadowColor));
            // Both materials also get visibility 1. The shadow material gets the texture as
            // _PatternTex, the shadow colour and a white pattern colour.
            Assert.Equal((setup.Sprite.texture, 1f), (material.GetTexture(MainTex), material.GetFloat(PatternVisibility)));
            Assert.Equal((setup.Sprite.texture, 1f), (shadowMaterial.GetTexture(PatternTex), shadowMaterial.GetFloat(PatternVisibility)));
            Near(Blue, shadowMaterial.GetColor(ShadowColor));
            Near(Color.white, shadowMaterial.GetColor(PatternColor));
        }

        [Fact]
        public void PingPongColoursSwingBetweenTheirTwoColours()
        {
            GameObject root = Lay(() =>
            {
                GameObject gameObject = GameScenes.Make("Swinging");
                gameObject.AddComponent<PingPongColorOverTime>().Set("_color0", Red).Set("_color1", Blue).Set("_speed", 2f);
                gameObject.AddComponent<PingPongImageColorOverTime>().Set("_color0", Red).Set("_color1", Blue).Set("_speed", 2f);
                return gameObject;
            });

            // One 0.25 s frame at speed 2 gives sin(0.5) ≈ 0.479, mapped to (0.479 + 1) / 2 ≈ 0.74
            // between red and blue. The result is the same on the sprite and on the Image.
            Frames(1, 0.25f);

            Color expected = Color.Lerp(Red, Blue, (Mathf.Sin(0.5f) + 1f) / 2f);
            Near(expected, root.GetComponent<SpriteRenderer>().color);
            Near(expected, root.GetComponent<Image>().color);
        }

        [Fact]
        public void TheResolutionDropdownListsTheScreensResolutionsShowsTheCurrentOneAndAppliesTheChosenOne()
        {
            // The resolutions are given largest first, but the dropdown lists them smallest first,
            // each label with a leading space, and selects index 1, the 1920 x 1080 entry.
            Screen.resolutions = new[] { new Resolution { width = 1920, height = 1080 }, new Resolution { width = 800, height = 600 } };
            ScreenResolutionHandler handler = Lay(() => GameScenes.Make("Settings").AddComponent<ScreenResolutionHandler>()
                .Set("_dropdown", GameScenes.Make("Dropdown").AddComponent<TMP_Dropdown>()));
            var dropdown = Object.FindObjectOfType<TMP_Dropdown>();

            Assert.Equal(new[] { " 800 x 600", " 1920 x 1080" }, dropdown.options.Select(o => o.text));
            Assert.Equal(1, dropdown.value);

            // Setting the dropdown value applies that resolution at once. ToggleFullScreen leaves
            // FullScreen false, and setting FullScreen to true sets Screen.fullScreen.
            dropdown.value = 0;
            Assert.Equal((800, 600), (Screen.width, Screen.height));
            handler.ToggleFullScreen();
            Assert.False(handler.FullScreen);
            handler.FullScreen = true;
            Assert.True(Screen.fullScreen);
        }

        [Fact]
        public void MinAttributeBoundsTheManagersSizes()
        {
            // Reads the MinAttribute on a private instance field of the manager; width and height
            // must both have a minimum of 0.5.
            float Bound(string field) => typeof(BackgroundPatternManager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetCustomAttribute<MinAttribute>().MinValue;

            Assert.Equal((0.5f, 0.5f), (Bound("_width"), Bound("_height")));
        }
    }
}
