/*
 * Starts the app once and checks that the splash video plays to its end with its sprite renderer
 * enabled, and that a first run then shows the agreement view.
 */
using DaldeZo.VelsaTec.UI;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace DaldeZo.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashVideoEndsThenTheFirstRunShowsTheAgreement()
        {
            using var app = new Harness();
            var splash = Harness.Node("Splash").GetComponent<VideoPlayer>();
            app.RunUntil(() => Harness.View<HMView_UserAgreement>() != null);
            Assert.False(splash.isPlaying);
            Assert.Equal(splash.length, splash.time, 3);
            Assert.True(Harness.Node("Splash").GetComponent<SpriteRenderer>().enabled);
        }
    }
}
