/*
 * Finds template tags in text and locates the Open XML elements around them. GetPlaceholders pulls
 * out the names between delimiter pairs, GetAllRootElements gathers the part roots to search, and
 * GetRunDataByPattern picks the first of those roots that holds a matching run. The ancestor and
 * tree walks find the closest container two elements share, and the elements lying between, before
 * or after them. Those walks are recursive helpers that share a result list, and where needed a
 * flag, passed by reference, so their result depends on the depth-first order in which children
 * are visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater
{
    public partial class DocXUtility
    {
        #region Public Methods

        /// <summary>
        /// Reads two characters at a time and counts nesting depth, recording the text between a
        /// level-one start delimiter and the end delimiter that brings the depth back to zero.
        /// Writing S and E for the two delimiters, "xSaSbEEyScE" gives "aSbE" and "c". A start with
        /// no matching end adds nothing, and the loop bound keeps each two-character read inside
        /// the string.
        /// </summary>
        public static List<string> GetPlaceholders(string text)
        {
            var placeholders = new List<string>();
            int start = text.IndexOf(Delimiters.StartDelimiter);
            int level = 0;
            int startIndex = 0;
            while (start != -1 && start < text.Length - 1)
            {
                string possibleDelimiter = text.Substring(start, 2);
                if (possibleDelimiter == Delimiters.StartDelimiter)
                {
                    level++;
                    start = start + 2;
                    if (level == 1)
                        startIndex = start;
                }
                else if (possibleDelimiter == Delimiters.EndDelimiter)
                {
                    level--;
                    start = start + 2;
                    if (level == 0)
                    {
                        placeholders.Add(text.Substring(startIndex, start - 2 - startIndex));
                        // After a complete placeholder the scan jumps to the next start delimiter,
                        // so end delimiters outside any placeholder are never counted, and -1 ends
                        // the loop.
                        start = text.IndexOf(Delimiters.StartDelimiter, start);
                    }
                }
                else
                    start += 1;
            }
            return placeholders;
        }

        /// <summary>
        /// The main document root comes first, then every footer, every header, and the footnotes
        /// and endnotes roots when those parts exist.
        /// </summary>
        public static List<OpenXmlElement> GetAllRootElements(WordprocessingDocument wordprocessingDocument)
        {
            MainDocumentPart mainDocunentPart = wordprocessingDocument.MainDocumentPart;
            List<OpenXmlElement> rootElements = new List<OpenXmlElement>() { mainDocunentPart.RootElement };
            foreach (var item in mainDocunentPart.FooterParts)
            {
                rootElements.Add(item.RootElement);
            }
            foreach (var item in mainDocunentPart.HeaderParts)
            {
                rootElements.Add(item.RootElement);
            }
            if (mainDocunentPart.FootnotesPart != null)
            {
                rootElements.Add(mainDocunentPart.FootnotesPart.RootElement);
            }
            if (mainDocunentPart.EndnotesPart != null)
            {
                rootElements.Add(mainDocunentPart.EndnotesPart.RootElement);
            }
            rootElements = rootElements.Where(x => !(x is FooterReference)).ToList();
            return rootElements;
        }

        /// <summary>
        /// Ancestors are listed from the nearest parent outward, so the first match is the closest
        /// container both share. Neither element is itself a candidate, and null means they are in
        /// different trees.
        /// </summary>
        public static OpenXmlElement FindCommonParent(OpenXmlElement element1, OpenXmlElement element2)
        {
            var element1Ancestors = element1.Ancestors();
            var element2Ancestors = element2.Ancestors();
            foreach (var ancestor1 in element1Ancestors)
            {
                foreach (var ancestor2 in element2Ancestors)
                {
                    //Detect common ancestor
                    if (ancestor1 == ancestor2)
                        return ancestor1;
                }
            }
            return null;
        }

        public static List<OpenXmlElement> FindRootElementsBetween(OpenXmlElement parent, OpenXmlElement element1, OpenXmlElement element2)
        {
            var rootElementsBetween = new List<OpenXmlElement>();
            bool insideBetweenRootElements = false;
            FindRootElementsBetween(parent, element1, parent, ref rootElementsBetween, ref insideBetweenRootElements, element2);
            return rootElementsBetween;
        }

        /// <summary>
        /// Returns the first run GetRunByPattern finds, searching the elements in list order,
        /// paired with the element it was found under; null when none holds one.
        /// </summary>
        public static ContainerData GetRunDataByPattern(List<OpenXmlElement> elements, string pattern)
        {
            foreach (var element in elements)
            {
                var innerElement = GetRunByPattern(element, pattern);
                if (innerElement != null)
                    return new ContainerData { Container = innerElement, Parent = element };
            }
            return null;
        }

        /// <summary>
        /// Collects elements of element1's exact runtime type found under element1's parent, up to
        /// and including element1, in document order.
        /// </summary>
        public static List<OpenXmlElement> FindElementsBefore(OpenXmlElement element1)
        {
            var results = new List<OpenXmlElement>();
            FindElementsBefore(element1, element1.Parent, ref results);
            return results;
        }

        public static List<OpenXmlElement> FindElementsAfter(OpenXmlElement element1)
        {
            var elements = new List<OpenXmlElement>();
            bool foundElement = false;
            FindElementsAfter(element1, element1.Parent, ref elements, ref foundElement);
            return elements;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A null predicate keeps every ancestor of type T.
        /// </summary>
        private static IEnumerable<T> Ancestors<T>(OpenXmlElement element, Func<T, bool> pred = null) where T : OpenXmlElement
        {
            return from a in element.Ancestors<T>()
                   where pred == null || pred(a)
                   select a;
        }

        /// <summary>
        /// The walk is preorder and the flag carries across calls. Because the flag turns on only
        /// when element1 is visited, the direct child of parent that holds element1 is added only
        /// when element1 is that child itself. Every later direct child visited is added until
        /// element2 is reached, whose subtree is then skipped.
        /// </summary>
        private static void FindRootElementsBetween(OpenXmlElement parent, OpenXmlElement element1, OpenXmlElement currentParent, ref List<OpenXmlElement> rootElementsBetween, ref bool insideBetweenRootElements, OpenXmlElement element2)
        {
            if(currentParent == null)
            {
                return;
            }

            if (currentParent == element1)
            {
                insideBetweenRootElements = true;
            }
            if (insideBetweenRootElements && currentParent.Parent == parent)
            {
                rootElementsBetween.Add(currentParent);
            }
            if (currentParent == element2)
            {
                insideBetweenRootElements = false;
                return;
            }
            foreach (OpenXmlElement child in currentParent.ChildElements)
            {
                FindRootElementsBetween(parent, element1, child, ref rootElementsBetween, ref insideBetweenRootElements, element2);
            }
        }

        /// <summary>
        /// Children of element1's type are added without being searched further, and any other
        /// child is searched recursively; reaching element1 adds it and ends the loop at that
        /// level.
        /// </summary>
        private static void FindElementsBefore<T>(T element1, OpenXmlElement parent, ref List<OpenXmlElement> results) where T :OpenXmlElement
        {
            if (parent == null)
            {
                return;
            }
            foreach (OpenXmlElement item in parent.ChildElements)
            {
                if (item.GetType() == element1.GetType())
                {
                    if (item == element1)
                    {
                        results.Add(item);
                        break;
                    }
                    results.Add(item);
                }
                else
                    FindElementsBefore(element1, item, ref results);
            }
        }

        /// <summary>
        /// Until element1 is met, each child is searched recursively. From then on, every child of
        /// element1's type is added, including ones nested below later children, because recursion
        /// still continues.
        /// </summary>
        private static void FindElementsAfter(OpenXmlElement element1, OpenXmlElement parent, ref List<OpenXmlElement> elements, ref bool foundRow)
        {
            if (parent == null)
            {
                return;
            }
            foreach (OpenXmlElement item in parent.ChildElements)
            {
                if (foundRow)
                {
                    if (item.GetType() == element1.GetType())
                    {
                        elements.Add(item);
                    }
                }
                if (item == element1)
                {
                    elements.Add(item);
                    foundRow = true;
                }
                // Once element1 has been found, the scan at a level stops at the first child with
                // the same type as element1's parent.
                if (item.GetType() == element1.Parent.GetType())
                {
                    if (foundRow)
                        break;
                }

                FindElementsAfter(element1, item, ref elements, ref foundRow);
            }
        }

        #endregion
    }
}
