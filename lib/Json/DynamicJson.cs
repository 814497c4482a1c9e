/*
 * Builds a JSON-like tree on the fly behind dynamic syntax. Member access reads or creates child
 * nodes in a name dictionary, integer indexing reads or grows a list of child nodes, and a scalar
 * sits in the value field. Containers are created on first use, so reading an absent path such as
 * d.a.b creates empty nodes and does not fail. Assigned values that are not already nodes are
 * wrapped, and conversion or ToString hands back the wrapped scalar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;

namespace Json {
    public class DynamicJson : DynamicObject
    {
        /// <summary>
        /// A node can hold a scalar, members and items at the same time; nothing here keeps them
        /// exclusive.
        /// </summary>
        private object __value = null;
        private Dictionary<string, DynamicJson> __dict = null;
        private List<DynamicJson> __list = null;

        public DynamicJson() { }

        private DynamicJson(object value) { __value = value; }

        public override string ToString() { return __value?.ToString() ?? string.Empty; }

        public override bool TryGetMember(GetMemberBinder binder, out object result) {
            trymember(null);
            if (__dict.ContainsKey(binder.Name)) {
                result = __dict[binder.Name];
            } else {
                // The new empty node is stored, so a later d.a.x = 1 writes into this tree and not
                // into a detached object.
                result = new DynamicJson();
                __dict[binder.Name] = result as DynamicJson;
            }
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value) {
            trymember(null);
            // Assigning a node keeps that same instance as the child; any other value, null
            // included, is wrapped as a scalar node.
            __dict[binder.Name] = value is DynamicJson ? value as DynamicJson : new DynamicJson(value);
            return true;
        }

        private void trymember(string name) {
            if (__dict == null) {
                __dict = new Dictionary<string, DynamicJson>();
            }
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result) {
            // Only the first index is used, and it must be a boxed int; any other index type fails
            // this cast.
            var index = (int)indexes[0];
            tryindex(index);
            result = __list[index];
            return true;
        }

        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value) {
            var index = (int)indexes[0];
            tryindex(index);
            __list[index] = value is DynamicJson ? value as DynamicJson : new DynamicJson(value);
            return true;
        }

        private void tryindex(int index) {
            if (__list == null) {
                __list = new List<DynamicJson>();
            }
            // The list is padded with empty nodes up to index + 1 items. Indexing an empty list at
            // 3 leaves four nodes and returns the one at position 3.
            if (index >= __list.Count) {
                while (__list.Count < index + 1) {
                    __list.Add(new DynamicJson());
                }
            }
        }

        public override bool TryConvert(ConvertBinder binder, out object result) {
            // The raw scalar is returned for any conversion target, so a node built only from
            // members or items converts to null.
            result = __value;
            return true;
        }

        public override bool TryBinaryOperation(BinaryOperationBinder binder, object arg, out object result) {
            return base.TryBinaryOperation(binder, arg, out result);
        }

        public override bool TryUnaryOperation(UnaryOperationBinder binder, out object result) {
            return base.TryUnaryOperation(binder, out result);
        }
    }


}
