using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace SkinningSample
{
    /// <summary>
    /// Plays the menu music and the sounds of the match, placed against a listener at the centre
    /// of the field.
    /// </summary>
    class AudioManager
    {
        static AudioManager instance;

        ContentManager content;
        internal SoundEffectInstance menuMusic;
        AudioListener listener;
        // Sounds still playing are kept here so they are not collected before they end.
        List<SoundEffectInstance> playing = new List<SoundEffectInstance>();

        AudioManager()
        {
            listener = new AudioListener();
        }

        public static AudioManager getInstance()
        {
            if (instance == null)
                instance = new AudioManager();
            return instance;
        }

        /// <summary>
        /// Called once by the host; sounds load through this ContentManager. The field is about
        /// 160 units wide, so distances are scaled to keep its sounds audible.
        /// </summary>
        public void initialize(ContentManager content)
        {
            this.content = content;
            SoundEffect.DistanceScale = 100;
        }

        /// <summary>
        /// Loops the menu music; it keeps playing if it already is.
        /// </summary>
        public void startMenuMusic()
        {
            if (menuMusic == null)
            {
                menuMusic = content.Load<SoundEffect>("menuMusic").CreateInstance();
                menuMusic.IsLooped = true;
            }
            if (menuMusic.State != SoundState.Playing)
                menuMusic.Play();
        }

        public void playSound3D(Vector3 position, string soundName, AudioEmitter emitter)
        {
            playing.RemoveAll(delegate(SoundEffectInstance s)
            {
                if (s.State != SoundState.Stopped)
                    return false;
                s.Dispose();
                return true;
            });

            emitter.Position = position;
            SoundEffectInstance sound = content.Load<SoundEffect>(soundName).CreateInstance();
            sound.Apply3D(listener, emitter);
            sound.Play();
            playing.Add(sound);
        }
    }
}
