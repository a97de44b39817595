/*
 * Checks the rules the jobs rest on: the loop file layout and its whole-number tempo, the order in
 * which StateManager calls exit and enter, the fade speed, where a hold may go and how turning a
 * note off clears it, the tempo bounds, the save menu with a loaded slot, and what start shows
 * when storage cannot be read. Most tests play through GameDriver as the job tests do. Others
 * drive objects directly: RecordingState logs every call so StateManager runs without the game,
 * and a separate PersistentData has its fade stepped by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace MrBeatLoop
{
    /// <summary>
    /// The rules the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void loopFileRoundTripCutsTheTempoToAWholeBpm()
        {
            GameDriver.run(true, GameDriver.newHome(), roundTrip);
        }

        private static IEnumerable<Func<bool>> roundTrip(GameDriver game)
        {
            LoopInstrumentBank bank = game.bank();
            // set takes instrument, column and row; one cell gets a note and another a hold, so
            // both states are written.
            bank.getLoop(0).set(10, 15, 11, Loop.NoteState.eOn);
            bank.getLoop(0).set(3, 6, 7, Loop.NoteState.eHold);
            // 133.7 is not a whole BPM, so saving must cut it.
            bank.getLoop(0).setBPM(133.7);
            bank.copyFrom(0);
            MemoryStream file = new MemoryStream();
            bank.saveToFile(1, new BinaryWriter(file));
            // One four-byte value for each cell of the 16 × 16 × 12 grid plus one for the tempo:
            // (3072 + 1) × 4 = 12292 bytes.
            Assert.Equal((16 * 16 * 12 + 1) * 4, file.Length);
            // Saving into slot 1 also makes it the loaded slot.
            Assert.Equal(1, bank.getLoadedIndex());

            // Rewinds so loadToBank reads the bytes just written.
            file.Position = 0;
            bank.loadToBank(2, new BinaryReader(file));
            Loop back = bank.getLoop(2);
            Assert.Equal(Loop.NoteState.eOn, back.get(10, 15, 11));
            Assert.Equal(Loop.NoteState.eHold, back.get(3, 6, 7));
            // The cell next to the hold stays off, so loading sets only what was saved.
            Assert.Equal(Loop.NoteState.eOff, back.get(3, 7, 7));
            // 133.7 comes back as 133, not 134: the tempo is cut to a whole BPM, not rounded.
            Assert.Equal(133, back.getBPM());
            // Saving also stored the loop into slot 1 with the cut tempo, not only into the file.
            Assert.Equal(133, bank.getLoop(1).getBPM());
            yield break;
        }

        /// <summary>
        /// A minimal State that appends every call it gets to a shared log and reports whatever
        /// transition the test puts in m_transition.
        /// </summary>
        private class RecordingState : State
        {
            private string m_name;
            private List<string> m_log;
            /// <summary>
            /// Null asks the manager to stay; a name asks it to switch, as the first update shows.
            /// </summary>
            public string m_transition;

            public RecordingState(string name, List<string> log)
            {
                m_name = name;
                m_log = log;
            }

            public override void enter() { m_log.Add("enter " + m_name); }
            public override void exit() { m_log.Add("exit " + m_name); }
            public override void update(double deltaTime) { m_log.Add("update " + m_name); }
            public override void draw() { }
            public override string getTransition() { return m_transition; }
            public override string getName() { return m_name; }
        }

        [Fact]
        public void stateManagerExitsTheOldStateBeforeTheNewOneEnters()
        {
            List<string> log = new List<string>();
            RecordingState splash = new RecordingState("splash", log);
            RecordingState menu = new RecordingState("menu", log);
            StateManager manager = new StateManager();
            manager.addState(splash);
            manager.addState(menu);

            // start enters splash without updating it.
            manager.start("splash");
            manager.update(0.016);
            splash.m_transition = "menu";
            // The switch follows this update inside the same manager.update call: splash updates,
            // reports menu, exits, then menu enters.
            manager.update(0.016);
            menu.m_transition = "nowhere";
            // For a name no state has, the log shows menu updated, exited and entered again.
            manager.update(0.016);

            Assert.Equal(new[] { "enter splash", "update splash", "update splash", "exit splash", "enter menu",
                                 "update menu", "exit menu", "enter menu" }, log);
        }

        [Fact]
        public void fadeMovesOneUnitASecondAndStopsOnItsTarget()
        {
            GameDriver.run(true, GameDriver.newHome(), fade);
        }

        private static IEnumerable<Func<bool>> fade(GameDriver game)
        {
            // A separate PersistentData, built from the running game's content, graphics device
            // and audio handler, so its fade moves only by the calls below.
            PersistentData data = new PersistentData(game.Content, game.GraphicsDevice, game.data().getAudioHandler());
            data.setFadeTarg(1.0);
            data.update(0.4);
            data.update(0.4);
            // After 0.8 seconds the fade has not reached 1.0; after 1.2 it has.
            Assert.False(data.isFaded());
            data.update(0.4);
            Assert.True(data.isFaded());
            // Going down to 0.5 takes half a second: not there after 0.25, there after 0.5.
            data.setFadeTarg(0.5);
            data.update(0.25);
            Assert.False(data.isFaded());
            data.update(0.25);
            Assert.True(data.isFaded());
            yield break;
        }

        [Fact]
        public void holdGoesOnlyRightAfterANoteOnAHoldInstrumentAndNoteOffClearsItsRun()
        {
            GameDriver.run(true, GameDriver.newHome(), hold);
        }

        private static IEnumerable<Func<bool>> hold(GameDriver game)
        {
            foreach (Func<bool> wait in game.toGrid())
            {
                yield return wait;
            }
            // Chiptune Bzzz holds nothing, even right after its note.
            yield return game.press("space");
            foreach (Func<bool> wait in game.moveTo(1, 0))
            {
                yield return wait;
            }
            // x places a hold; on this instrument it is refused even right after a note.
            yield return game.press("x");
            Assert.Equal(Loop.NoteState.eOff, game.current().get(0, 1, 0));

            // Dark Bass holds, but only after a note or a hold.
            for (int i = 0; i < 4; i++)
            {
                // Four Downs step from instrument 0 to instrument 4.
                yield return game.press("Down");
            }
            yield return game.press("x");
            // Column 1 has no note before it on this instrument, so the hold is refused.
            Assert.Equal(Loop.NoteState.eOff, game.current().get(4, 1, 0));
            foreach (Func<bool> wait in game.moveTo(0, 0))
            {
                yield return wait;
            }
            // A note at column 0 lets holds chain through columns 1 and 2, each one following the
            // note or the hold before it.
            yield return game.press("space");
            for (int column = 1; column < 3; column++)
            {
                foreach (Func<bool> wait in game.moveTo(column, 0))
                {
                    yield return wait;
                }
                yield return game.press("x");
                Assert.Equal(Loop.NoteState.eHold, game.current().get(4, column, 0));
            }
            foreach (Func<bool> wait in game.moveTo(3, 0))
            {
                yield return wait;
            }
            // A second note at column 3 starts a new run, and the hold at column 4 belongs to it.
            yield return game.press("space");
            foreach (Func<bool> wait in game.moveTo(4, 0))
            {
                yield return wait;
            }
            yield return game.press("x");

            // Turning the first note off clears its holds, up to the next note.
            foreach (Func<bool> wait in game.moveTo(0, 0))
            {
                yield return wait;
            }
            // space on the first note turns it off, and with it the holds that follow.
            yield return game.press("space");
            for (int column = 0; column < 3; column++)
            {
                Assert.Equal(Loop.NoteState.eOff, game.current().get(4, column, 0));
            }
            Assert.Equal(Loop.NoteState.eOn, game.current().get(4, 3, 0));
            Assert.Equal(Loop.NoteState.eHold, game.current().get(4, 4, 0));
        }

        [Fact]
        public void tempoStaysWithin60And240()
        {
            GameDriver.run(true, GameDriver.newHome(), tempo);
        }

        private static IEnumerable<Func<bool>> tempo(GameDriver game)
        {
            foreach (Func<bool> wait in game.toGrid())
            {
                yield return wait;
            }
            // Held for two seconds, the tempo stops at 240.
            yield return game.hold("h", 2.0);
            Assert.Equal(240, game.current().getBPM());
            // Three seconds of f bring it down until it stops at 60.
            yield return game.hold("f", 3.0);
            Assert.Equal(60, game.current().getBPM());
        }

        [Fact]
        public void saveMenuWithALoadedSlotOffersSaveAndAFailedSaveKeepsTheSlotList()
        {
            string home = GameDriver.newHome();
            GameDriver.writeLoop(home, 5, 100, new[] { 0, 0, 0 });
            GameDriver.run(false, home, saveLoaded);
        }

        private static IEnumerable<Func<bool>> saveLoaded(GameDriver game)
        {
            string saves = GameDriver.saves(game.m_home);
            yield return game.until("load_new");
            // Slot 5 is the only saved loop, so one Down selects it.
            yield return game.press("Down");
            yield return game.press("space");
            yield return game.until("game_state");
            foreach (Func<bool> wait in game.moveTo(1, 0))
            {
                yield return wait;
            }
            // A new note at column 1, row 0 marks what Save must write.
            yield return game.press("space");
            yield return game.press("Control_L");
            yield return game.until("save_menu");

            // The rows are Resume, Save, Save As, New/Load: Save writes the loaded slot.
            yield return game.press("Down");
            yield return game.press("space");
            // Reading the file back into spare slot 9 shows that loop5.txt now holds the new note.
            game.bank().loadToBank(9, new BinaryReader(File.OpenRead(Path.Combine(saves, "loop5.txt"))));
            Assert.Equal(Loop.NoteState.eOn, game.bank().getLoop(9).get(0, 1, 0));

            // Save As opens the slot list on the loaded slot; a slot that cannot be written keeps
            // it open.
            yield return game.press("Down");
            yield return game.press("Down");
            yield return game.press("space");
            // The slot list opens with m_row on slot 5, the loaded one.
            Assert.Equal(1, GameDriver.get<int>(game.currentState(), "m_column"));
            Assert.Equal(5, GameDriver.get<int>(game.currentState(), "m_row"));
            // A directory named loop6.txt makes writing slot 6 fail.
            Directory.CreateDirectory(Path.Combine(saves, "loop6.txt"));
            yield return game.press("Down");
            yield return game.press("space");
            Assert.Equal(1, GameDriver.get<int>(game.currentState(), "m_column"));
            // After the failed write the state still has m_column 1 and sits on row 6, so the slot
            // list stays open for another choice.
            Assert.Equal(6, GameDriver.get<int>(game.currentState(), "m_row"));
        }

        [Fact]
        public void failedLoadAtStartWaitsForStart()
        {
            // The unplugged folder is not created, so storage cannot be found.
            string home = Path.Combine(GameDriver.newHome(), "unplugged");
            GameDriver.run(true, home, failedLoad);
            // A connected device whose container cannot be opened: a file stands in its place.
            home = GameDriver.newHome();
            File.WriteAllText(Path.Combine(home, "Mr BeatLoop"), "");
            GameDriver.run(true, home, failedLoad);
        }

        private static IEnumerable<Func<bool>> failedLoad(GameDriver game)
        {
            yield return game.until("load_settings");
            // After 70 frames the state is still load_settings: a failed load does not move on by
            // itself.
            yield return game.frames(70);
            Assert.Equal("load_settings", game.state());
            // "Could not load. Press start to continue" stands at 300, 300.
            yield return game.capture();
            bool text = false;
            // Scans row 315 from x 300 to 599 for any pixel whose red is above 200.
            for (int x = 300; x < 600; x++)
            {
                text |= game.pixel(x, 315).R > 200;
            }
            Assert.True(text);
            // Return acts as start; only then does the game go on to the new/load screen.
            yield return game.press("Return");
            yield return game.until("load_new");
        }
    }
}
