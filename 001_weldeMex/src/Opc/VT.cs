using System.Xml.Serialization;
using weldeMex.KS;
using System.Windows.Forms;

namespace weldeMex.Opc {
    /// <summary>
    /// Chứa các thông tin để giao tiếp với OPCDA.
    /// </summary>
    public class VT {
        /// <summary>
        /// ProgID của Server.
        /// </summary>
        public string ProgID;

        /// <summary>
        /// Mã số của điểm. Để phân biệt điểm.
        /// </summary>
        public string ItemID;

        /// <summary>
        /// Nút điều khiển tương ứng.
        /// </summary>
        [XmlIgnore]
        public ksNode Node;
    }
}
