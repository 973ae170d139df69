/*
 * Holds one chat message with its text, creation time, display font and color, a flag and an
 * emotion array, and is marked serializable on top of its base contract type; instances start from
 * field defaults and are filled by a constructor or the setters.
 */
using System;
using ESBasic;
using System.Windows.Forms;
using System.Drawing;
using ESFramework.Engine.ContractStyle.Stream;

namespace RapidEngineDemo.Core
{
    [Serializable]
    public class TextChatContract : BaseSerializeContract
    {
        /// <summary>
        /// Taken from the local clock when the object is built, not when it is sent; the setter can
        /// overwrite it.
        /// </summary>
        private DateTime timeSended = DateTime.Now;
        private string text = null;
        private bool containsForeignObject = false;
        private ESBasic.Collections.SortedArray<int, uint> localEmotionArray = null;
        /// <summary>
        /// Font and color defaults survive the shorter constructors; the full constructor replaces
        /// both with whatever is passed.
        /// </summary>
        private Font font = new Font("宋体",9);
        private Color foreColor = Color.Black;

        public TextChatContract(){
        }

        /// <summary>
        /// Only the text is set, so the flag stays false and the emotion array null.
        /// </summary>
        public TextChatContract(string _text){
            this.text = _text;
        }

        public TextChatContract(string _text, bool _containsForeignObject, ESBasic.Collections.SortedArray<int, uint> _ary, Font _font, Color _foreColor)
        {
            this.text = _text;
            this.containsForeignObject = _containsForeignObject;
            this.localEmotionArray = _ary;
            this.font = _font;
            this.foreColor = _foreColor;
        }



        public DateTime TimeSended
        {
            get { return timeSended; }
            set { timeSended = value; }
        }
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        public bool ContainsForeignObject
        {
            get { return containsForeignObject; }
            set { containsForeignObject = value; }
        }
        public ESBasic.Collections.SortedArray<int, uint> LocalEmotionArray
        {
            get { return localEmotionArray; }
            set { localEmotionArray = value; }
        }
        public Font Font
        {
            get { return font; }
            set { font = value; }
        }
        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }

    }
}
