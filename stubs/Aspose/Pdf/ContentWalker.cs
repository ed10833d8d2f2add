// Part of the Aspose.PDF stand-in: follows the graphics state of a page's content operators.
using System;
using System.Collections.Generic;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Content.Objects;

namespace Aspose.Pdf
{
    internal static class ContentWalker
    {
        /// <summary>
        /// Calls visit for each operator with the current transformation matrix in force at it,
        /// following q, Q and cm.
        /// </summary>
        internal static void Walk(CSequence content, Action<COperator, XMatrix> visit)
        {
            var ctm = XMatrix.Identity;
            var saved = new Stack<XMatrix>();
            foreach (CObject item in content)
            {
                if (item is not COperator op)
                {
                    continue;
                }
                switch (op.OpCode.OpCodeName)
                {
                    case OpCodeName.q:
                        saved.Push(ctm);
                        break;
                    case OpCodeName.Q:
                        if (saved.Count > 0)
                        {
                            ctm = saved.Pop();
                        }
                        break;
                    case OpCodeName.cm:
                        ctm = ToMatrix(op.Operands) * ctm;
                        break;
                }
                visit(op, ctm);
            }
        }

        internal static XMatrix ToMatrix(CSequence operands)
        {
            return new XMatrix(Number(operands[0]), Number(operands[1]), Number(operands[2]), Number(operands[3]), Number(operands[4]), Number(operands[5]));
        }

        /// <summary>
        /// The angle, in degrees counterclockwise, by which the matrix turns the x axis.
        /// </summary>
        internal static double Angle(XMatrix matrix)
        {
            return Math.Atan2(matrix.M12, matrix.M11) * 180 / Math.PI;
        }

        private static double Number(CObject operand)
        {
            return operand is CInteger integer ? integer.Value : ((CReal)operand).Value;
        }
    }
}
