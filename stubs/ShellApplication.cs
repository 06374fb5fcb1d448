// Stand-in for the Windows shell's COM object "Shell.Application" (Mono has no COM). Answers the calls 获取BPM makes,
// NameSpace(folder).ParseName(file).ExtendedProperty("System.Music.BeatsPerMinute"), from the file's own ID3v2 tag
// (frame TBPM; TBP in ID3v2.2), as the shell's MP3 property handler does. null when the file has no such frame.
using System.IO;
using System.Text;

namespace WindowsFormsApplication1
{
    public class ShellApplication
    {
        public ShellFolder NameSpace(string folder)
        {
            return new ShellFolder(folder);
        }
    }

    public class ShellFolder
    {
        private readonly string folder;

        public ShellFolder(string folder)
        {
            this.folder = folder;
        }

        public ShellFolderItem ParseName(string name)
        {
            return new ShellFolderItem(Path.Combine(folder, name));
        }
    }

    public class ShellFolderItem
    {
        private readonly string path;

        public ShellFolderItem(string path)
        {
            this.path = path;
        }

        public string ExtendedProperty(string name)
        {
            return name == "System.Music.BeatsPerMinute" ? ReadTextFrame(path, "TBPM", "TBP") : null;
        }

        // ID3v2.2-2.4: a 10-byte header ("ID3", version, revision, flags, syncsafe size), an optional extended header,
        // then frames (2.2: 3-byte id and size; 2.3: 4-byte id and size; 2.4: 4-byte id and syncsafe size) and padding.
        private static string ReadTextFrame(string file, string id, string id22)
        {
            byte[] tag;
            int version, flags;
            using (FileStream fs = File.OpenRead(file))
            {
                byte[] head = new byte[10];
                if (fs.Read(head, 0, 10) < 10 || head[0] != 'I' || head[1] != 'D' || head[2] != '3') return null;
                version = head[3];
                flags = head[5];
                tag = new byte[Syncsafe(head, 6)];
                int got = 0, n;
                while (got < tag.Length && (n = fs.Read(tag, got, tag.Length - got)) > 0) got += n;
            }
            int pos = 0;
            if (version == 3 && (flags & 0x40) != 0) pos = 4 + BigEndian(tag, 0);
            if (version == 4 && (flags & 0x40) != 0) pos = Syncsafe(tag, 0);
            int idLength = version == 2 ? 3 : 4, headLength = version == 2 ? 6 : 10;
            while (pos + headLength <= tag.Length && tag[pos] != 0)
            {
                string frameId = Encoding.ASCII.GetString(tag, pos, idLength);
                int size = version == 2 ? (tag[pos + 3] << 16) | (tag[pos + 4] << 8) | tag[pos + 5]
                    : version == 3 ? BigEndian(tag, pos + 4) : Syncsafe(tag, pos + 4);
                pos += headLength;
                if (frameId == (version == 2 ? id22 : id)) return Text(tag, pos, size);
                pos += size;
            }
            return null;
        }

        // A text frame: an encoding byte (0 Latin-1, 1 UTF-16 with BOM, 2 UTF-16BE, 3 UTF-8), then the text.
        private static string Text(byte[] b, int pos, int size)
        {
            if (size < 1) return "";
            byte encoding = b[pos];
            int start = pos + 1, count = size - 1;
            Encoding e;
            if (encoding == 0) e = Encoding.GetEncoding(28591);
            else if (encoding == 3) e = Encoding.UTF8;
            else if (encoding == 2) e = Encoding.BigEndianUnicode;
            else
            {
                // The byte order mark says which UTF-16 it is, and is no part of the text.
                e = b[start] == 0xFE ? Encoding.BigEndianUnicode : Encoding.Unicode;
                start += 2;
                count -= 2;
            }
            return e.GetString(b, start, count).TrimEnd('\0');
        }

        private static int Syncsafe(byte[] b, int i)
        {
            return (b[i] << 21) | (b[i + 1] << 14) | (b[i + 2] << 7) | b[i + 3];
        }

        private static int BigEndian(byte[] b, int i)
        {
            return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
        }
    }
}
