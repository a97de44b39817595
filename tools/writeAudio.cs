// Writes the placeholder XACT audio the game opens: Content/audio/audio.xgs (engine settings),
// audio.xsb (sound bank) and audio.xwb (wave bank). Each cue plays one short plain tone: the note
// cues of every instrument sound at their note's pitch, and the splash cue "wwrx" at A5.
// Run from the project's root: dotnet run tools/writeAudio.cs
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

class WriteAudio
{
    const int m_rate = 22050;
    const double m_seconds = 0.15;

    static void Main(string[] args)
    {
        string folder = args.Length > 0 ? args[0] : Path.Combine("Content", "audio");
        Directory.CreateDirectory(folder);

        // Wave 0 to 11 are C to B of the fourth octave, wave 12 is the splash tone.
        string[] notes = { "C", "CS", "D", "DS", "E", "F", "FS", "G", "GS", "A", "AS", "B" };
        List<byte[]> waves = new List<byte[]>();
        for (int n = 0; n < 12; n++)
        {
            waves.Add(tone(440.0 * Math.Pow(2.0, (n - 9) / 12.0)));
        }
        waves.Add(tone(880.0));

        List<string> cueNames = new List<string>();
        List<int> cueWaves = new List<int>();
        cueNames.Add("wwrx");
        cueWaves.Add(12);
        foreach (int ins in new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 9, 10, 11 })
        {
            for (int n = 0; n < 12; n++)
            {
                cueNames.Add("INS" + ins + "-" + notes[n]);
                cueWaves.Add(n);
            }
        }

        File.WriteAllBytes(Path.Combine(folder, "audio.xgs"), writeSettings());
        File.WriteAllBytes(Path.Combine(folder, "audio.xsb"), writeSoundBank(cueNames, cueWaves));
        File.WriteAllBytes(Path.Combine(folder, "audio.xwb"), writeWaveBank(waves));
    }

    /// <summary>
    /// Mono 16-bit samples of a sine at the given frequency, faded in and out over 5 ms so it
    /// starts and ends without a click.
    /// </summary>
    static byte[] tone(double frequency)
    {
        int count = (int)(m_rate * m_seconds);
        int edge = m_rate / 200;
        MemoryStream data = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(data);
        for (int i = 0; i < count; i++)
        {
            double gain = Math.Min(1.0, Math.Min(i, count - 1 - i) / (double)edge);
            writer.Write((short)(12000.0 * gain * Math.Sin(2.0 * Math.PI * frequency * i / m_rate)));
        }
        return data.ToArray();
    }

    /// <summary>
    /// Engine settings: one category, "Default", at full volume with no instance limit, and no
    /// variables, curves or effects.
    /// </summary>
    static byte[] writeSettings()
    {
        const int header = 77;
        const int categories = header;
        const int categoryNames = categories + 10;
        MemoryStream data = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(data);
        writer.Write(Encoding.ASCII.GetBytes("XGSF"));
        writer.Write((ushort)0);            // tool version
        writer.Write((ushort)42);           // format version
        writer.Write((ushort)0);            // crc
        writer.Write(0L);                   // last modified
        writer.Write((byte)1);              // platform
        writer.Write((ushort)1);            // categories
        writer.Write((ushort)0);            // variables
        writer.Write((ushort)0);
        writer.Write((ushort)0);
        writer.Write((ushort)0);            // curves
        writer.Write((ushort)0);            // effect presets
        writer.Write((ushort)0);            // effect parameters
        writer.Write(categories);
        writer.Write(categoryNames);        // variables: none
        writer.Write(0);
        writer.Write(0);                    // category name index
        writer.Write(0);
        writer.Write(0);                    // variable name index
        writer.Write(categoryNames);
        writer.Write(categoryNames + 8);    // variable names: none
        writer.Write(0);                    // curves
        writer.Write(0);                    // effect presets
        writer.Write(0);                    // effect parameters

        writer.Write((byte)0xFF);           // max instances: no limit
        writer.Write((ushort)0);            // fade in
        writer.Write((ushort)0);            // fade out
        writer.Write((byte)0);              // instance flags
        writer.Write((ushort)0);
        writer.Write((byte)0xB4);           // volume: 0 dB
        writer.Write((byte)2);              // public
        writer.Write(Encoding.ASCII.GetBytes("Default\0"));
        return data.ToArray();
    }

    /// <summary>
    /// Sound bank: a simple cue for each name, each with a simple sound that plays its wave from
    /// the wave bank "audio".
    /// </summary>
    static byte[] writeSoundBank(List<string> cueNames, List<int> cueWaves)
    {
        string names = string.Join("\0", cueNames) + "\0";
        const int header = 74 + 64;
        const int waveBankNames = header;
        const int cues = waveBankNames + 64;
        int sounds = cues + 5 * cueNames.Count;
        int cueNameTable = sounds + 12 * cueNames.Count;

        MemoryStream data = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(data);
        writer.Write(Encoding.ASCII.GetBytes("SDBK"));
        writer.Write((ushort)0);            // tool version
        writer.Write((ushort)43);           // format version
        writer.Write((ushort)0);            // crc
        writer.Write(0L);                   // last modified
        writer.Write((byte)1);              // platform
        writer.Write((ushort)cueNames.Count);   // simple cues
        writer.Write((ushort)0);            // complex cues
        writer.Write((ushort)0);
        writer.Write((ushort)cueNames.Count);   // all cues
        writer.Write((byte)1);              // wave banks
        writer.Write((ushort)cueNames.Count);   // sounds
        writer.Write((ushort)names.Length);
        writer.Write((ushort)0);
        writer.Write(cues);
        writer.Write(0);                    // complex cues
        writer.Write(cueNameTable);
        writer.Write(0);
        writer.Write(0);                    // variation tables
        writer.Write(0);
        writer.Write(waveBankNames);
        writer.Write(0);                    // cue name hash table
        writer.Write(0);                    // cue name hash values
        writer.Write(sounds);
        writer.Write(fixedName("audio"));   // this bank's name
        writer.Write(fixedName("audio"));   // the wave bank's name, as the wave bank holds it

        for (int i = 0; i < cueNames.Count; i++)
        {
            writer.Write((byte)0);          // flags
            writer.Write(sounds + 12 * i);
        }
        foreach (int wave in cueWaves)
        {
            writer.Write((byte)0);          // flags: a simple sound
            writer.Write((ushort)0);        // category
            writer.Write((byte)0xB4);       // volume: 0 dB
            writer.Write((short)0);         // pitch
            writer.Write((byte)0);          // priority
            writer.Write((ushort)0);        // filter
            writer.Write((ushort)wave);     // track
            writer.Write((byte)0);          // wave bank
        }
        writer.Write(Encoding.ASCII.GetBytes(names));
        return data.ToArray();
    }

    /// <summary>
    /// In-memory wave bank "audio": the bank data, 24 bytes of metadata for each entry, then the
    /// samples of every entry one after the other.
    /// </summary>
    static byte[] writeWaveBank(List<byte[]> waves)
    {
        const int header = 52;
        const int bankData = header;
        const int bankDataLength = 84;
        const int metaData = bankData + bankDataLength;
        int metaDataLength = 24 * waves.Count;
        int waveData = metaData + metaDataLength;
        int waveDataLength = 0;
        foreach (byte[] wave in waves)
        {
            waveDataLength += wave.Length;
        }

        MemoryStream data = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(data);
        writer.Write(Encoding.ASCII.GetBytes("WBND"));
        writer.Write(46);                   // content version
        writer.Write(44);                   // header version
        writer.Write(bankData);
        writer.Write(bankDataLength);
        writer.Write(metaData);
        writer.Write(metaDataLength);
        writer.Write(0);                    // seek tables
        writer.Write(0);
        writer.Write(0);                    // entry names
        writer.Write(0);
        writer.Write(waveData);
        writer.Write(waveDataLength);

        writer.Write(0);                    // flags: in memory, no entry names
        writer.Write(waves.Count);
        writer.Write(fixedName("audio"));
        writer.Write(24);                   // metadata size of an entry
        writer.Write(0);                    // entry name size
        writer.Write(4);                    // alignment

        // PCM mini format: codec 0, one channel, the rate, and a block of 2 bytes.
        int format = (1 << 2) | (m_rate << 5) | (2 << 23);
        int offset = 0;
        foreach (byte[] wave in waves)
        {
            writer.Write((wave.Length / 2) << 4);   // flags and duration in samples
            writer.Write(format);
            writer.Write(offset);
            writer.Write(wave.Length);
            writer.Write(0);                // loop start
            writer.Write(0);                // loop length
            offset += wave.Length;
        }
        foreach (byte[] wave in waves)
        {
            writer.Write(wave);
        }
        return data.ToArray();
    }

    static byte[] fixedName(string name)
    {
        byte[] bytes = new byte[64];
        Encoding.ASCII.GetBytes(name).CopyTo(bytes, 0);
        return bytes;
    }
}
