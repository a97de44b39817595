/*
 * Loading screen that reads the saved loops into the instrument bank before play starts. On its
 * first update it uses a storage device that is already connected, or else asks the player to pick
 * one with the Guide selector. The selector's callback opens the "Mr BeatLoop" container, then
 * fills or clears each of 20 bank slots. A successful load sets m_loaded, and getTransition then
 * moves to "load_new". If loading stalls or fails, a message is shown and Start sets m_loaded
 * instead.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;


namespace MrBeatLoop {
    class InitialLoadState : State {
        private PersistentData m_persistentData;
        private LoopInstrumentBank m_bank;
        private bool m_loaded;
        private bool m_loading;


        public InitialLoadState(PersistentData persistentData, LoopInstrumentBank bank) {
            m_persistentData = persistentData;
            m_bank = bank;
        }

        /// <summary>
        /// Busy-waits until no Guide overlay is open, since the storage selector started in update
        /// needs the Guide.
        /// </summary>
        public override void enter() {
            while (Guide.IsVisible) ;
        }
        public override void exit() {
        }
        public override void update(double deltaTime) {
            // Runs only once: m_loading is set before either path starts, so later updates take
            // the else branch.
            if (!m_loaded && !m_loading) {
                if (m_persistentData.getStorageDevice() != null && m_persistentData.getStorageDevice().IsConnected) {
                    m_loading = true;
                    loadLoopsCallback(null);
                    return;
                } else {
                    // If the selector cannot be shown, the exception is swallowed with m_loading
                    // already true, which leaves the player at the Start prompt.
                    try {
                        m_loading = true;
                        Guide.BeginShowStorageDeviceSelector(loadLoopsCallback, null);
                    } catch {
                    }
                }
            } else {
                // Start ends the wait whether loading failed or the callback never ran, for
                // example when the selector was cancelled and no device was returned.
                if (m_loading && !m_loaded && m_persistentData.getInputWrapper().isPressed(InputWrapper.GameControl.buttonStartPause))
                    m_loaded = true;
            }
        }
        public override String getTransition() {
            if (m_loaded)
                return "load_new";
            else
                return null;
        }
        public override String getName() {
            return "load_settings";
        }
        public override void draw() {
            m_persistentData.getDevice().Clear(Color.Black);
            // The message appears whenever loading has begun and not finished, which includes
            // while the selector is open. The fade target of 0.0 is set on every such frame.
            if (m_loading && !m_loaded) {
                m_persistentData.setFadeTarg(0.0);
                m_persistentData.getSpriteBatch().Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                m_persistentData.getSpriteBatch().DrawString(m_persistentData.getFont24(), "Could not load. Press start to continue", new Vector2(300f, 300f), Color.White);
                m_persistentData.getSpriteBatch().End();
            }
        }

        private void loadLoopsCallback(IAsyncResult result) {
            // A null result means update called this directly with an already-stored device.
            // Otherwise the player's choice is stored, and a cancelled choice leaves nothing
            // connected, so nothing loads.
            if (result != null && result.IsCompleted) {
                m_persistentData.setStorageDevice(Guide.EndShowStorageDeviceSelector(result));
            }
            if (m_persistentData.getStorageDevice() != null && m_persistentData.getStorageDevice().IsConnected) {
                try {
                    using (StorageContainer container = m_persistentData.getStorageDevice().OpenContainer("Mr BeatLoop")) {
                        try {
                            // Slot i reads file "loop" + i + ".txt"; a missing file clears that
                            // slot so stale data does not survive.
                            for (int i = 0; i < 20; i++) {
                                string filename = Path.Combine(container.Path, "loop" + i + ".txt");

                                if (File.Exists(filename)) {
                                    using (FileStream stream = File.Open(filename, FileMode.Open)) {
                                        BinaryReader br = new BinaryReader(stream);
                                        m_bank.loadToBank(i, br);
                                    }

                                } else {
                                    m_bank.clearBank(i);
                                }
                            }
                        } catch {
                            // A read failure partway through still counts as loaded. Earlier slots
                            // keep their new data and later slots keep whatever they held before.
                            m_loaded = true;
                            return;
                        }
                        m_loaded = true;
                    }
                } catch {
                    // Failing to open the container leaves m_loading set, so the failure message
                    // shows and Start moves on.
                }
            }
        }

    }
}
