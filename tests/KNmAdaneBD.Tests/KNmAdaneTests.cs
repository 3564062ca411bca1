/*
 * Drives each KNmAdane call against the server in stubs/KNmAdaneServer, which ServidorFixture
 * starts once for this class and all its tests share. Most tests log in first through Conectar,
 * since that server faults any call made on a channel before ProgramLogin. The assertions fix what
 * KNmAdane must give back: server faults as COMException with the fault text, and DBNull, null and
 * ref values converted between caller and server.
 */
using System;
using System.Runtime.InteropServices;
using KNmAdaneBD;
using Xunit;

namespace KNmAdaneBD.Tests
{
    /// <summary>
    /// Each job through KNmAdane against the stand-in server.
    /// </summary>
    public class KNmAdaneTests : IClassFixture<ServidorFixture>
    {
        readonly ServidorFixture servidor;

        public KNmAdaneTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Each call opens a separate KNmAdane with its own session; the server echoes the user
        /// name as the only element of the output.
        /// </summary>
        KNmAdane Conectar()
        {
            KNmAdane adane = new KNmAdane();
            adane.Set_Appserver("localhost", servidor.Puerto);
            Object salida;
            String error;
            Assert.Equal(0, adane.ProgramLogin(new Object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(new Object[] { "ana" }, salida);
            return adane;
        }

        [Fact]
        public void ProgramLoginRechazadoDevuelveUnoConElMotivo()
        {
            KNmAdane adane = new KNmAdane();
            adane.Set_Appserver("localhost", servidor.Puerto);
            Object salida;
            String error;
            // An empty user is rejected by the server with code 1 and a reason, not with an
            // exception.
            Assert.Equal(1, adane.ProgramLogin(new Object[] { "", "clave" }, out salida, out error));
            Assert.Equal("El usuario esta vacio", error);
        }

        [Fact]
        public void FaultDelServidorLlegaComoCOMExceptionConSuMensaje()
        {
            KNmAdane adane = new KNmAdane();
            adane.Set_Appserver("localhost", servidor.Puerto);
            // No login on this channel, so the server faults; its text must arrive unchanged as
            // the COMException message.
            COMException ex = Assert.Throws<COMException>(() => adane.BuscarFechaServidor());
            Assert.Equal("Debe iniciar sesion con ProgramLogin en este canal antes de BuscarFechaServidor", ex.Message);
        }

        [Fact]
        public void AS_ApplyUpdatesYAS_GetRecords()
        {
            KNmAdane adane = Conectar();
            Int32 errores;
            Object ownerData = new Object[] { "dueno", 1 };
            // The server returns null for the update; the client must hand it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, adane.AS_ApplyUpdates("empleados", new Object[] { "Ana", "Luis" }, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);

            Int32 registros;
            Object parametros = 5;
            // Count 1 keeps the first of the two stored rows; Params went in as 5 and must come
            // back as an empty string, with OwnerData unchanged.
            Assert.Equal(new Object[] { "Ana" }, adane.AS_GetRecords("empleados", 1, out registros, 0, null, ref parametros, ref ownerData));
            Assert.Equal(1, registros);
            Assert.Equal("", parametros);
            Assert.Equal(new Object[] { "dueno", 1 }, ownerData);

            parametros = DBNull.Value;
            // DBNull in Params and an empty CommandText still give every row when Count is -1.
            Assert.Equal(new Object[] { "Ana", "Luis" }, adane.AS_GetRecords("empleados", -1, out registros, 0, "", ref parametros, ref ownerData));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void PeticionesAlProveedor()
        {
            KNmAdane adane = Conectar();
            Int32 errores;
            Object ownerData = "dueno";
            adane.AS_ApplyUpdates("cargos", "Gerente", 0, out errores, ref ownerData);
            // Names come back as one comma-separated string that may include other tests'
            // providers, so only membership is checked.
            Assert.Contains("cargos", ((String)adane.AS_GetProviderNames()).Split(','));
            Assert.Equal(new Object[] { "cargos", "dueno" }, adane.AS_GetParams("cargos", ref ownerData));
            Assert.Equal(new Object[] { "cargos", new Object[] { 3 }, 2, "dueno" }, adane.AS_RowRequest("cargos", new Object[] { 3 }, 2, ref ownerData));
            // DBNull as Data must reach the server as an array holding one empty string, which the
            // server echoes.
            Assert.Equal(new Object[] { "cargos", new Object[] { "" } }, adane.AS_DataRequest("cargos", DBNull.Value));
        }

        [Fact]
        public void AS_ExecuteDevuelveLosParametrosConElComando()
        {
            KNmAdane adane = Conectar();
            Object parametros = new Object[] { 7 };
            Object ownerData = "dueno";
            adane.AS_Execute("cargos", "DELETE", ref parametros, ref ownerData);
            // The server puts the command text in front of the parameters and returns them through
            // the ref argument.
            Assert.Equal(new Object[] { "DELETE", 7 }, parametros);
        }

        [Fact]
        public void GenericDevuelveLaEntradaYConvierteDBNull()
        {
            KNmAdane adane = Conectar();
            Object salida;
            Assert.Equal(2, adane.Generic(new Object[] { "a", new Object[] { 1, 2 } }, out salida));
            Assert.Equal(new Object[] { "a", new Object[] { 1, 2 } }, salida);
            // DBNull input arrives as a one-element array holding an empty string, so the server
            // counts 1.
            Assert.Equal(1, adane.Generic(DBNull.Value, out salida));
            Assert.Equal(new Object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            // The date comes from the server's clock, so a minute either side is accepted.
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasYBuscarPathProgramaArreglo()
        {
            KNmAdane adane = Conectar();
            adane.ActualizarSalidas("NOM01");
            Object salida;
            adane.BuscarPathProgramaArreglo(new Object[] { "NOM01", "NOM02" }, "", "A", "ana", out salida);
            Assert.Equal(new Object[] { "ana/NOM01", "ana/NOM02" }, salida);
        }

        [Fact]
        public void GenerarRMTYAsignaEmpresa()
        {
            KNmAdane adane = Conectar();
            Assert.Equal(3, adane.GenerarRMT(new Object[] { 1, 2, 3 }));
            adane.AsignaEmpresa(new Object[] { "EMP01" });
        }

        [Fact]
        public void EjecutarSQLDevuelveLosValoresORechazaSinSentencia()
        {
            KNmAdane adane = Conectar();
            Object salida;
            String error;
            Assert.Equal(0, adane.EjecutarSQL(new Object[] { "SELECT ?", 4 }, out salida, out error));
            // The server drops the SQL text and returns the remaining values.
            Assert.Equal(new Object[] { 4 }, salida);
            Assert.Equal(1, adane.EjecutarSQL(new Object[] { "" }, out salida, out error));
            Assert.Equal("La sentencia SQL esta vacia", error);
        }

        [Fact]
        public void TrasReiniciarElServidorReconectaDondeElCodigoLoDice()
        {
            KNmAdane payroll = Conectar();
            KNmAdane datos = Conectar();
            // Restarting the process drops both sessions and every stored delta.
            servidor.Reiniciar();

            Object salida;
            String error;
            // Generic on the old session must fail with a message ending in the inactivity text,
            // and AS_Execute must fail too.
            COMException ex = Assert.Throws<COMException>(() => payroll.Generic(new Object[] { 1 }, out salida));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            Object parametros = "";
            Object ownerData = "";
            Assert.Throws<COMException>(() => payroll.AS_Execute("cargos", "DELETE", ref parametros, ref ownerData));
            payroll.Dispose();
            // After Dispose, EjecutarSQL must succeed on the same object, so it must reopen a
            // channel and log in, since the server faults calls made before ProgramLogin.
            Assert.Equal(0, payroll.EjecutarSQL(new Object[] { "SELECT ?", 4 }, out salida, out error));

            Int32 registros;
            // datos was not disposed, yet this call must work and return no rows, since the
            // restart cleared the stored deltas.
            Assert.Equal(new Object[0], datos.AS_GetRecords("empleados", -1, out registros, 0, null, ref parametros, ref ownerData));
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            KNmAdane adane = Conectar();
            adane.Dispose();
            // Unlike EjecutarSQL after Dispose in the restart test, this call must throw.
            Assert.Throws<COMException>(() => adane.BuscarFechaServidor());
        }
    }
}
