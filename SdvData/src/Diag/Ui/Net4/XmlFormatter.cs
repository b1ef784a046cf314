/*
 * Re-indents an XML string with a hand-written scanner rather than a parser. FormatXml first
 * copies the leading line or declaration as it stands, then Format repeatedly calls FindNextTag,
 * which classifies the next span as text, comment, CDATA, opening, closing or self-closed tag and
 * sets where it ends. Format inserts a newline and four spaces per nesting level as the span's
 * type demands, and WriteElement copies the span and advances the cursor. _OpenTagName remembers
 * the last opened tag, so a matching closing tag stays on the same line, as in <a>text</a>.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    public class XmlFormatter
    {
        private string _Input;
        private StringBuilder _Xml;
        /// <summary>
        /// _ElementStart and _ElementEnd bound the current span in _Input; WriteElement copies from
        /// start to end and then moves start to end.
        /// </summary>
        private int _ElementStart;
        private int _ElementEnd;
        /// <summary>
        /// Nesting depth; each level adds four spaces after a line break.
        /// </summary>
        private int _Indent;
        /// <summary>
        /// Name of the latest opening tag. BreakLine clears it, so a closing tag matches it only
        /// when nothing but text came between them.
        /// </summary>
        private string _OpenTagName;

        private XmlFormatter(string input)
        {
            _Input = input;
            _Xml = new StringBuilder(input.Length);
            _ElementStart = 0;
        }

        /// <summary>
        /// Everything up to the first CR or LF, or up to the end of the "?&gt;" declaration when that
        /// comes first, is copied verbatim. With neither, the input is returned unchanged.
        /// </summary>
        public static string FormatXml(string input)
        {
            return new XmlFormatter(input).Format();
        }

        private void WriteElement()
        {
            // A negative length is skipped, but _ElementStart still moves to _ElementEnd.
            int len = _ElementEnd - _ElementStart;
            if (len >= 0)
            {
                _Xml.Append(_Input, _ElementStart, len);
            }
            _ElementStart = _ElementEnd;
        }

        private void BreakLine()
        {
            _OpenTagName = null;
            _Xml.Append('\n');
            _Xml.Append(' ', _Indent * 4);
        }

        /// <summary>
        /// Unlike BreakLine, leaves _OpenTagName set, because FindNextTag has just recorded the tag
        /// being opened and its closing tag may follow on the same line.
        /// </summary>
        private void BreakLineForOpenTag()
        {
            _Xml.Append('\n');
            _Xml.Append(' ', _Indent * 4);
        }

        private string Format()
        {
            // The verbatim prefix ends at the first CR or LF, or just after ?> when the
            // declaration ends earlier or there is no line break.
            _ElementEnd = _Input.IndexOfAny(new char[]
            { '\r', '\n' });
            // IndexOf gives -1 when ?> is absent, making declarationEnd 1, which the >= 2 and < 2
            // tests treat as no declaration.
            int declarationEnd = _Input.IndexOf("?>") + 2;
            if (_ElementEnd < 0 || (declarationEnd >= 2 && declarationEnd < _ElementEnd))
            {
                _ElementEnd = declarationEnd;
                if (_ElementEnd < 2)
                {
                    return _Input;
                }
            }
            // After this, _ElementStart sits at the line break, and the scan for tags starts
            // there.
            WriteElement();

            ElementType elementType;

            // Example: for <?xml version="1.0"?><a><b/></a> the output is the declaration, then
            // <a> on a new line, <b/> on a new line indented 4 spaces, and </a> on a new line at
            // depth 0.
            while (FindNextTag(out elementType))
            {
                switch (elementType)
                {
                    case ElementType.SelfClosed:
                    case ElementType.CData:
                    case ElementType.Comment:
                        BreakLine();
                        WriteElement();
                        break;
                    case ElementType.OpeningTag:
                        // The break comes before the tag and the depth rises after it, so the tag
                        // sits at its parent's depth and its children one level deeper.
                        BreakLineForOpenTag();
                        WriteElement();
                        _Indent = _Indent + 1;
                        break;
                    case ElementType.ClosingTagSameLine:
                        // No line break is written, so the closing tag follows its text directly;
                        // the depth still drops by one.
                        _Indent--;
                        _Indent = _Indent.Constrain(0, Int32.MaxValue);
                        WriteElement();
                        // The tag is closed, so a closing tag after it goes on its own line.
                        _OpenTagName = null;
                        break;
                    case ElementType.ClosingTag:
                        // Depth drops before the break, so the closing tag lines up with its
                        // opening tag.
                        _Indent--;
                        _Indent = _Indent.Constrain(0, Int32.MaxValue);
                        BreakLine();
                        WriteElement();
                        break;
                    default:
                        // Text is copied as it stands, including any surrounding whitespace;
                        // whitespace-only gaps between tags were already skipped by FindNextTag.
                        WriteElement();
                        break;
                }
            }
            return _Xml.ToString();
        }


        private bool FindNextTag(out ElementType type)
        {
            type = ElementType.Text;
            // Reaching the end of input stops Format's loop.
            if (_ElementStart >= _Input.Length)
            {
                return false;
            }
            int tagStart = _Input.IndexOf('<', _ElementStart);
            // No '<' remains, so the rest of the input is one text span.
            if (tagStart < 0)
            {
                type = ElementType.Text;
                _ElementEnd = _Input.Length;
                return true;
            }
            // A gap between the cursor and the next tag that holds more than whitespace is
            // returned as its own text span ending at the tag.
            string text = _Input.Substring(_ElementStart, tagStart - _ElementStart).Trim();
            if (text != "")
            {
                type = ElementType.Text;
                _ElementEnd = tagStart;
                return true;
            }

            // A whitespace-only gap is skipped by moving the start to the tag, so it is never
            // written.
            _ElementStart = tagStart;

            // 4<len & must be comment

            if (_Input.Length >= (tagStart + 4) && _Input.Substring(tagStart, 4) == "<!--")
            {
                type = ElementType.Comment;
                // With no closing marker IndexOf gives -1, so +3 gives 2, which is below 3, and
                // the span then runs to the end of input; the CDATA case below works the same way
                // with its own marker.
                _ElementEnd = _Input.IndexOf("-->", tagStart + 4) + 3;
                if (_ElementEnd < 3)
                {
                    _ElementEnd = _Input.Length;
                }
                return true;
            }
            if (_Input.Length >= (tagStart + 9) && _Input.Substring(tagStart, 9) == "<![CDATA[")
            {
                type = ElementType.CData;
                _ElementEnd = _Input.IndexOf("]]>", tagStart + 9) + 3;
                if (_ElementEnd < 3)
                {
                    _ElementEnd = _Input.Length;
                }
                return true;
            }
            // The tag ends just after the next '>'. Without one, -1 + 1 gives 0, and the span runs
            // to the end of input.
            _ElementEnd = _Input.IndexOf(">", tagStart + 1) + 1;
            if (_ElementEnd < 1)
            {
                _ElementEnd = _Input.Length;
            }

            if (_ElementStart + 1 < _Input.Length && _Input[_ElementStart + 1] == '/')
            {
                type = ElementType.ClosingTag;
                // Offset 2 skips "</" before comparing the name with the last opened tag.
                if (!String.IsNullOrEmpty(_OpenTagName) && TagName(2) == _OpenTagName)
                {
                    type = ElementType.ClosingTagSameLine;
                }
            }
            else if (_ElementEnd - 2 > _ElementStart && _Input[_ElementEnd - 2] == '/')
            {
                // The character before '>' is '/', as in <b/>; the position test requires that '/'
                // to lie after the '<'.
                type = ElementType.SelfClosed;
            }
            else
            {
                // Offset 1 skips the '<'.
                _OpenTagName = TagName(1);
                type = ElementType.OpeningTag;
            }
            return true;
        }


        private string TagName(int offset)
        {
            // Collects name characters from offset past _ElementStart. Example: for </row.data>
            // with offset 2 it yields row.data.
            int name_end = _ElementStart + offset;

            for (; name_end < _Input.Length; name_end++)
            {
                if (!IsValidTagNameChar(_Input[name_end]))
                {
                    break;
                }
            }

            return _Input.Substring(_ElementStart + offset, name_end - _ElementStart - offset);
        }


        /// <summary>
        /// ASCII-only test; any other character, including whitespace, '&gt;' and '/', ends the
        /// name.
        /// </summary>
        private bool IsValidTagNameChar(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return true;
            }
            if (c >= 'A' && c <= 'Z')
            {
                return true;
            }
            if (c >= 'a' && c <= 'z')
            {
                return true;
            }
            if (c == '.' || c == '_')
            {
                return true;
            }
            return false;
        }

        private enum ElementType
        {
            SelfClosed,
            CData,
            Comment,
            OpeningTag,
            ClosingTagSameLine,
            ClosingTag,
            Text
        }
    }
}
