using System;
using System.Data;
using Xunit;

namespace LORREREN.Tests
{
    [Collection("Ambiente")]
    public class DadosTests
    {
        [Fact]
        public void ClienteIncluiPelasDuasFormasEListaPorFiltro()
        {
            var cliente = new ClienteData { Nome = "Ana", CPF = "01234567890", ddd_fixo = "011", telefone_fixo = "0800-1234", ddd_celular = "011", telefone_celular = "99999-8888" };
            int id = cliente.Incluir();
            Assert.True(id > 0);

            DataTable um = new ClienteData { ClienteId = id }.ListarFiltro();
            Assert.Equal(1, um.Rows.Count);
            Assert.Equal("0800-1234", um.Rows[0]["telefone_fixo"]);
            Assert.Equal("Ana", um.Rows[0]["Nome"]);
        }
    }
}
