/*
 * Drives the whole game through its keys and checks each job a player sees: startup through splash
 * and storage, loading saved slots, editing the grid, playback, the trial limit, saving and
 * quitting. Each test hands GameDriver.run a home folder and a scenario iterator. Every Func<bool>
 * the scenario yields is a condition the driver waits on before resuming it, so an assert after a
 * yield sees the game only once that condition holds. Saved loops are seeded into the home with
 * writeLoop before a run, and the save test runs twice on one home so the second start reads what
 * the first wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace MrBeatLoop
{
    /// <summary>
    /// One test for each job the game sets out to do, played through the keys.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void startWalksSplashAndStorageLoadToNewLoadScreen()
        {
            // A fresh home holds no saved loops, so start has nothing to fail on and should pass
            // straight through storage loading to the new/load screen.
            GameDriver.run(true, GameDriver.newHome(), start);
        }

        private static IEnumerable<Func<bool>> start(GameDriver game)
        {
            yield return game.until("load_new");
            // The states seen so far must be exactly these three, in this order, with nothing in
            // between.
            Assert.Equal(new[] { "splash", "load_settings", "load_new" }, game.m_statesSeen);
            // Once the white fade has gone, the screen is black behind its white text.
            yield return game.frames(70);
            // capture grabs the current frame; pixel then reads from that frame, so it must come
            // after the 70-frame wait.
            yield return game.capture();
            Assert.Equal(Color.Black, game.pixel(20, 20));
            Assert.Equal(Color.White, game.pixel(660, 110));
        }

        [Fact]
        public void startLoadsSavedLoopsAndClearsSlotsWithoutAFile()
        {
            string home = GameDriver.newHome();
            // Slot 2 gets a 150 BPM loop with one note, in the argument order Loop.get uses:
            // instrument 4, column 3, row 9.
            GameDriver.writeLoop(home, 2, 150, new[] { 4, 3, 9 });
            GameDriver.run(false, home, loadAtStart);
        }

        private static IEnumerable<Func<bool>> loadAtStart(GameDriver game)
        {
            // Slot 5 is given a note before storage loading runs, so the test can tell whether a
            // slot with no file is cleared or keeps stale notes.
            game.bank().getLoop(5).set(0, 0, 0, Loop.NoteState.eOn);
            yield return game.until("load_new");
            Assert.Equal(Loop.NoteState.eOn, game.bank().getLoop(2).get(4, 3, 9));
            Assert.Equal(150, game.bank().getLoop(2).getBPM());
            Assert.True(game.bank().getLoop(5).isEmpty());
        }

        [Fact]
        public void newLoadScreenLoadsTheChosenSavedLoop()
        {
            string home = GameDriver.newHome();
            GameDriver.writeLoop(home, 3, 90, new[] { 0, 0, 0 });
            GameDriver.writeLoop(home, 7, 200, new[] { 1, 2, 3 });
            GameDriver.run(false, home, loadSaved);
        }

        private static IEnumerable<Func<bool>> loadSaved(GameDriver game)
        {
            yield return game.until("load_new");
            // The second saved loop in the list is slot 7.
            yield return game.press("Down");
            yield return game.press("Down");
            yield return game.press("space");
            yield return game.until("game_state");
            // The notes and tempo are checked on current(), the loop the grid edits, not only on
            // the bank slot.
            Assert.Equal(7, game.bank().getLoadedIndex());
            Assert.Equal(Loop.NoteState.eOn, game.current().get(1, 2, 3));
            Assert.Equal(200, game.current().getBPM());
        }

        [Fact]
        public void newLoadScreenInTrialOnlyCreatesANewLoop()
        {
            string home = GameDriver.newHome();
            GameDriver.writeLoop(home, 3, 90, new[] { 0, 0, 0 });
            // The first argument is true here, as in the other trial tests, so slot 3 on disk must
            // not be loaded whatever is chosen.
            GameDriver.run(true, home, trialNew);
        }

        private static IEnumerable<Func<bool>> trialNew(GameDriver game)
        {
            yield return game.until("load_new");
            yield return game.press("Down");
            yield return game.press("space");
            yield return game.until("game_state");
            // -1 means no slot is loaded, which is why the save menu later offers Save As but no
            // Save.
            Assert.Equal(-1, game.bank().getLoadedIndex());
            Assert.True(game.current().isEmpty());
        }

        [Fact]
        public void editSetsNotesMovesCursorAndChangesInstrumentAndTempo()
        {
            GameDriver.run(true, GameDriver.newHome(), edit);
        }

        private static IEnumerable<Func<bool>> edit(GameDriver game)
        {
            // toGrid is itself a list of waits; each is passed on so the driver waits on it before
            // the next key.
            foreach (Func<bool> wait in game.toGrid())
            {
                yield return wait;
            }
            // The cursor starts on instrument 0 at column 0, row 0, so this press sets that cell.
            yield return game.press("space");
            Assert.Equal(Loop.NoteState.eOn, game.current().get(0, 0, 0));
            foreach (Func<bool> wait in game.moveTo(2, 1))
            {
                yield return wait;
            }
            yield return game.press("space");
            Assert.Equal(Loop.NoteState.eOn, game.current().get(0, 2, 1));
            // space toggles: a second press on an on cell turns it back off.
            yield return game.press("space");
            Assert.Equal(Loop.NoteState.eOff, game.current().get(0, 2, 1));
            // On the grid Down changes the instrument rather than the row, so rows are reached
            // through moveTo.
            yield return game.press("Down");
            Assert.Equal(1, game.bank().getCurrentInstrument());
            yield return game.press("space");
            Assert.Equal(Loop.NoteState.eOn, game.current().get(1, 2, 1));
            // Half a second of h raises the tempo above the starting 120, but by an amount that
            // depends on frame timing, so only bounds and wholeness are checked.
            yield return game.hold("h", 0.5);
            double bpm = game.current().getBPM();
            Assert.True(bpm > 120 && bpm < 240);
            Assert.Equal(Math.Floor(bpm), bpm);
        }

        [Fact]
        public void playSoundsEachColumnAsThePlayheadEntersIt()
        {
            GameDriver.run(true, GameDriver.newHome(), play);
        }

        private static IEnumerable<Func<bool>> play(GameDriver game)
        {
            foreach (Func<bool> wait in game.toGrid())
            {
                yield return wait;
            }
            // Dark Bass stops its note on an empty cell: on at step 2, held at 3, off at 4.
            Loop loop = game.bank().getLoop(0);
            // Instrument 4 gets a note at column 2 and a hold at column 3, both on row 5, whose
            // cue is watched below.
            loop.set(4, 2, 5, Loop.NoteState.eOn);
            loop.set(4, 3, 5, Loop.NoteState.eHold);
            // The notes were written straight into slot 0; copyFrom(0) carries them into the loop
            // that plays before the playhead reaches column 2.
            game.bank().copyFrom(0);
            Instrument darkBass = GameDriver.get<List<Instrument>>(game.bank(), "m_instruments")[4];
            Cue[] cues = GameDriver.get<Cue[]>(darkBass, "m_cue");

            // Each predicate waits until the playhead's whole step equals the given column, so the
            // asserts after it run on the first frame inside that column.
            yield return () => step(game) == 2;
            Cue played = cues[5];
            Assert.NotNull(played);
            Assert.Equal("INS4-FS", played.Name);
            yield return () => step(game) == 3;
            // On the hold step the very same cue object is kept, so the note is not started again.
            Assert.Same(played, cues[5]);
            yield return () => step(game) == 4;
            // At the empty column 4 the cue for row 5 has been stopped and dropped.
            Assert.Null(cues[5]);

            // At 120 BPM the playhead moves 4 steps a second: 30 frames of 16 ms move it 1.92.
            double from = GameDriver.get<double>(game.bank(), "m_beatPos");
            yield return game.frames(30);
            // Adding 16 before the modulo keeps the distance right when the playhead wraps: from
            // 15.5 to 1.42 gives (1.42 − 15.5 + 16) % 16 = 1.92.
            double moved = (GameDriver.get<double>(game.bank(), "m_beatPos") - from + 16) % 16;
            Assert.Equal(1.92, moved, 6);
        }

        private static int step(GameDriver game)
        {
            // Casting drops the fraction, turning the playhead position into the column it is in.
            return (int)GameDriver.get<double>(game.bank(), "m_beatPos");
        }

        [Fact]
        public void trialRefusesANoteOnAFourthInstrumentAndWarns()
        {
            GameDriver.run(true, GameDriver.newHome(), trialLimit);
        }

        private static IEnumerable<Func<bool>> trialLimit(GameDriver game)
        {
            foreach (Func<bool> wait in game.toGrid())
            {
                yield return wait;
            }
            // Each pass sets a note on one instrument and steps down, leaving instruments 0, 1 and
            // 2 in use and the cursor on instrument 3.
            for (int instrument = 0; instrument < 3; instrument++)
            {
                yield return game.press("space");
                yield return game.press("Down");
            }
            yield return game.press("space");
            // The note on the fourth instrument is refused, so the cell stays off.
            Assert.Equal(Loop.NoteState.eOff, game.current().get(3, 0, 0));
            yield return game.capture();
            Color warning = game.pixel(600, 240);
            Assert.True(warning.R > 150 && warning.G < 100, "the red warning box shows");

            // One of the three already in use still takes notes.
            yield return game.press("Up");
            foreach (Func<bool> wait in game.moveTo(1, 0))
            {
                yield return wait;
            }
            yield return game.press("space");
            Assert.Equal(Loop.NoteState.eOn, game.current().get(2, 1, 0));
        }

        [Fact]
        public void saveMenuSavesAsIntoASlotThatTheNextStartReads()
        {
            string home = GameDriver.newHome();
            GameDriver.run(false, home, saveAs);
            GameDriver.run(false, home, readBack);
        }

        private static IEnumerable<Func<bool>> saveAs(GameDriver game)
        {
            foreach (Func<bool> wait in game.toGrid())
            {
                yield return wait;
            }
            yield return game.press("space");
            // Left Control opens the save menu from the grid.
            yield return game.press("Control_L");
            yield return game.until("save_menu");
            // Nothing is loaded, so the rows are Resume, Save As, New/Load.
            yield return game.press("Down");
            yield return game.press("space");
            yield return game.press("Down");
            yield return game.press("Down");
            yield return game.press("space");
            Assert.True(File.Exists(Path.Combine(GameDriver.saves(game.m_home), "loop2.txt")));
            // A positive m_saved on the current state marks that the save went through.
            Assert.True(GameDriver.get<double>(game.currentState(), "m_saved") > 0.0);
            // Save As also makes slot 2 the loaded slot.
            Assert.Equal(2, game.bank().getLoadedIndex());
            yield return game.press("Down");
            yield return game.press("Down");
            yield return game.press("space");
            yield return game.until("load_new");
        }

        private static IEnumerable<Func<bool>> readBack(GameDriver game)
        {
            yield return game.until("load_new");
            // The note set at column 0, row 0 in the first run must come back from loop2.txt.
            Assert.Equal(Loop.NoteState.eOn, game.bank().getLoop(2).get(0, 0, 0));
        }

        [Fact]
        public void quitOnNewLoadScreenEndsTheProgram()
        {
            GameDriver.run(true, GameDriver.newHome(), quit);
        }

        private static IEnumerable<Func<bool>> quit(GameDriver game)
        {
            yield return game.until("load_new");
            // x on the new/load screen quits.
            yield return game.press("x");
            // The game ends its run by itself; waiting on here would time out.
            yield return () => false;
        }
    }
}
