/*
 * Builds a search expression tree from lexed tokens, reading left to right. NOT becomes an empty
 * unary node and OR an empty binary node. A "(" group is parsed recursively into one element, and
 * every other token becomes a leaf. expandTree inserts each element into the tree built so far. It
 * fills the first operator slot still waiting for an operand, or else joins tree and element with
 * an AND, so keys that are merely adjacent are ANDed. For example, "A OR B C" becomes AND(A, OR(B,
 * C)). Parsing fails on an unmatched "(" or when an insertion fails.
 */
namespace Ozeki
{
    using System;
    using System.Linq;

    internal class OzSearchOperationParser
    {
        /// <summary>
        /// An empty token array returns true with a null tree.
        /// </summary>
        public static bool TryParse(OzSearchToken[] tokens, out IOzSearchElement expressionTree)
        {
            expressionTree = null;
            for (int i = 0; i < tokens.Length; i++)
            {
                OzSearchToken token = tokens[i];
                switch (token.MyType)
                {
                    case OzSearchKeyType.Lparent:
                    {
                        // Pairs "(" with its matching ")", so nested groups such as
                        // "( A ( B ) C )" end at the outer ")".
                        int closingIndex = -1;
                        // depth counts the inner "(" tokens not yet closed. For tokens "(", A,
                        // "(", B, ")", C, ")" with i = 0, depth rises at index 2, drops back at
                        // index 4, and index 6 is the match.
                        int depth = 0;
                        for (int j = i + 1; j < tokens.Length; j++)
                        {
                            if (tokens[j].MyType == OzSearchKeyType.Lparent)
                            {
                                depth++;
                            }
                            else if (tokens[j].MyType == OzSearchKeyType.Rparent)
                            {
                                if (depth == 0)
                                {
                                    closingIndex = j;
                                    break;
                                }
                                depth--;
                            }
                        }
                        if (closingIndex == -1)
                        {
                            return false;
                        }
                        IOzSearchElement element;
                        // Passes only the tokens strictly between the pair, closingIndex - i - 1
                        // of them, so 5 in the example above. The parsed group is then inserted as
                        // a single element.
                        if (!TryParse(tokens.Skip<OzSearchToken>(i + 1).Take<OzSearchToken>((closingIndex - i) - 1).ToArray(), out element))
                        {
                            return false;
                        }
                        expressionTree = expandTree(expressionTree, element);
                        if (expressionTree == null)
                        {
                            return false;
                        }
                        // Jumps to the ")"; the loop's i++ then moves past it.
                        i = closingIndex;
                        continue;
                    }
                    case OzSearchKeyType.NOT:
                    {
                        // NOT is inserted with no child, and the next element becomes its operand.
                        OzSearchOperatorUnary unaryOp = new OzSearchOperatorUnary(OzSearchOperatorUnary.Type.NOT);
                        expressionTree = expandTree(expressionTree, unaryOp);
                        if (expressionTree == null)
                        {
                            return false;
                        }
                        continue;
                    }
                    case OzSearchKeyType.OR:
                    {
                        // OR is inserted empty. The next two complete elements fill Left and then
                        // Right, so "OR A B C" gives AND(OR(A, B), C).
                        OzSearchOperationBinary binaryOp = new OzSearchOperationBinary(OzSearchOperationBinary.Type.OR);
                        expressionTree = expandTree(expressionTree, binaryOp);
                        if (expressionTree == null)
                        {
                            return false;
                        }
                        continue;
                    }
                }
                // Any other token type becomes a leaf that carries the token and its parameters.
                OzSearchItem leaf = createLeafElement(token);
                expressionTree = expandTree(expressionTree, leaf);
                // Null comes back only when expandTree meets an element type it does not handle.
                if (expressionTree == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills Left, then Right, each first completing an operator still waiting for operands;
        /// an element after a complete node wraps it in an AND with it.
        /// </summary>
        private static IOzSearchElement addElementToBinaryOp(OzSearchOperationBinary binaryOp, IOzSearchElement element)
        {
            if (binaryOp.Left == null)
            {
                binaryOp.Left = element;
                return binaryOp;
            }
            if (!isComplete(binaryOp.Left))
            {
                binaryOp.Left = expandTree(binaryOp.Left, element);
                return binaryOp;
            }
            if (binaryOp.Right == null)
            {
                binaryOp.Right = element;
                return binaryOp;
            }
            if (!isComplete(binaryOp.Right))
            {
                binaryOp.Right = expandTree(binaryOp.Right, element);
                return binaryOp;
            }
            return createBinaryAndElement(binaryOp, element);
        }

        /// <summary>
        /// Puts the element under a childless NOT, or passes it down to a pending operator inside
        /// the child. Once the NOT is complete, the element is ANDed after it, so "NOT A B" gives
        /// AND(NOT A, B).
        /// </summary>
        private static IOzSearchElement addElementToUnaryOp(OzSearchOperatorUnary unaryOp, IOzSearchElement element)
        {
            if (unaryOp.Child == null)
            {
                unaryOp.Child = element;
                return unaryOp;
            }
            if (!isComplete(unaryOp.Child))
            {
                unaryOp.Child = expandTree(unaryOp.Child, element);
                return unaryOp;
            }
            return createBinaryAndElement(unaryOp, element);
        }

        /// <summary>
        /// False while a NOT or OR in the element still waits for an operand.
        /// </summary>
        private static bool isComplete(IOzSearchElement element)
        {
            OzSearchOperatorUnary unaryOp = element as OzSearchOperatorUnary;
            if (unaryOp != null)
            {
                return unaryOp.Child != null && isComplete(unaryOp.Child);
            }
            OzSearchOperationBinary binaryOp = element as OzSearchOperationBinary;
            if (binaryOp != null)
            {
                return binaryOp.Left != null && binaryOp.Right != null && isComplete(binaryOp.Left) && isComplete(binaryOp.Right);
            }
            return true;
        }

        /// <summary>
        /// The existing tree becomes Left, so the original left-to-right order is kept.
        /// </summary>
        private static IOzSearchElement createBinaryAndElement(IOzSearchElement leftElement, IOzSearchElement rightElement)
        {
            OzSearchOperationBinary binary = new OzSearchOperationBinary(OzSearchOperationBinary.Type.AND) {
                Left = leftElement,
                Right = rightElement
            };
            return binary;
        }

        private static OzSearchItem createLeafElement(OzSearchToken token)
        {
            return new OzSearchItem(token);
        }

        /// <summary>
        /// A null tree simply becomes the element. A leaf is always ANDed with what follows, so A
        /// followed by OR gives AND(A, OR()), and the later operands then fill that OR through its
        /// Right slot.
        /// </summary>
        private static IOzSearchElement expandTree(IOzSearchElement currentElement, IOzSearchElement element)
        {
            if (currentElement == null)
            {
                return element;
            }
            if (currentElement is OzSearchItem)
            {
                return createBinaryAndElement(currentElement, element);
            }
            OzSearchOperatorUnary unaryOp = currentElement as OzSearchOperatorUnary;
            if (unaryOp != null)
            {
                return addElementToUnaryOp(unaryOp, element);
            }
            OzSearchOperationBinary binaryOp = currentElement as OzSearchOperationBinary;
            if (binaryOp != null)
            {
                return addElementToBinaryOp(binaryOp, element);
            }
            // Unknown element types give null, and every caller turns that into a failed parse.
            return null;
        }
    }
}
