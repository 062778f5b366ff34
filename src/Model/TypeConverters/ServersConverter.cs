/*
 * A type converter that answers false to every CanConvertFrom and CanConvertTo query, whatever the
 * type or context.
 */
using System;
using System.ComponentModel;

namespace S4Launcher.Model.TypeConverters {
    class ServersConverter : TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            return false;
        }
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            return false;
        }
    }
}
