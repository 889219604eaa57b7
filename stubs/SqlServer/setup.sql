-- Stand-in for SQL Server: the login, and the three databases with just the columns the queries
-- name. Text columns are bpchar, so = ignores trailing spaces as on SQL Server. Dates are read as
-- SQL Server (us_english) reads them: mm/dd/yyyy.
ALTER ROLE postgres PASSWORD 'postgres';
DROP DATABASE IF EXISTS wms WITH (FORCE);
DROP DATABASE IF EXISTS erp WITH (FORCE);
DROP DATABASE IF EXISTS ems2espe WITH (FORCE);
CREATE DATABASE wms;
CREATE DATABASE erp;
CREATE DATABASE ems2espe;
ALTER DATABASE wms SET datestyle = 'ISO, MDY';
ALTER DATABASE erp SET datestyle = 'ISO, MDY';
ALTER DATABASE ems2espe SET datestyle = 'ISO, MDY';

\c wms
\ir funcoes.sql
CREATE TABLE ProdutosWMS (CdCliente integer, CdProduto bpchar, DsProduto bpchar, CdUnidadeMedida bpchar,
  QtUm2 numeric, NrDiasValidade integer, QtPesoLiquido numeric, QtPesoBruto numeric, InAtivo integer);
CREATE TABLE OrdensServico (CdOrdemServico integer, CdFilial integer, DtOrdemServico timestamp,
  DtEmissaoDocumento timestamp, DsDocumentoMercadoria bpchar, DsObservacoes bpchar,
  InStatusExecucao integer, InCancelada integer);
CREATE TABLE ItensOSEntrada (CdOrdemServico integer, CdItemOrdemServico integer, CdCliente integer,
  CdProduto bpchar, CdLote bpchar, InSaldo integer, DtValidade timestamp, QtProduto numeric,
  QtPesoBruto numeric, QtPesoLiquido numeric, QtPesoLiquidoSaidas numeric);
CREATE TABLE TicketsOSEntrada (CdOrdemServico integer, CdItemOrdemServico integer, CdTicket integer,
  QtProduto numeric, QtProdutoProgramacoes numeric, QtProdutoSaidas numeric, DtFabricacao timestamp,
  CdDeposito bpchar, CdX integer, CdY integer, CdZ integer);
CREATE TABLE EnderecosDepositos (CdDeposito bpchar, CdX integer, CdY integer, CdZ integer, DsApelido bpchar);
CREATE TABLE ProgramacaoSaidas (CdProgramacaoSaida integer, CdCliente integer, DsPlanoCliente bpchar,
  DtConclusao timestamp);
CREATE TABLE ItensProgramacaoSaida (CdProgramacaoSaida integer, CdItemProgramacaoSaida integer,
  CdCliente integer, CdProduto bpchar);
CREATE TABLE ItensOsSaida (CdOrdemServico integer, CdProgramacaoSaida integer, CdItemProgramacaoSaida integer,
  CdOSEntrada integer, CdItemOsEntrada integer, QtProduto numeric, QtPesoBrutoDigitado numeric,
  QtPesoLiquidoDigitado numeric);
CREATE TABLE OperacoesOS (CdOrdemServico integer, DtHoraTerminoMovimentacao timestamp);

\c erp
\ir funcoes.sql
CREATE TABLE ldp_item (itCodigo bpchar, descItem bpchar, fmCodigo integer, fmCodCom integer,
  geCodigo integer, codObsoleto integer);
CREATE TABLE ldp_familia (fmCodigo integer, descricao bpchar);
CREATE TABLE ldp_fam_comerc (fmCodCom integer, descricao bpchar);
CREATE TABLE ldp_ld_ext_item (itCodigo bpchar, canalItem bpchar);
CREATE TABLE ldp_saldo_estoque (itCodigo bpchar, codEstabel integer, codDepos bpchar, codLocaliz bpchar,
  qtidadeAtu numeric);
CREATE TABLE ldp_movto_estoq (itCodigo bpchar, codEstabel integer, codDepos bpchar, codLocaliz bpchar,
  dtTrans timestamp, tipoTrans integer, espDocto integer, nroDocto bpchar, natOperacao bpchar,
  quantidade numeric);
CREATE TABLE ldp_devol_cli (itCodigo bpchar, codEstabel integer, codEmitente integer, nroDocto bpchar,
  serieDocto bpchar, natOperacao bpchar, dtDevol timestamp);
CREATE TABLE ldp_ld_ext_docum_est (codEmitente integer, nroDocto bpchar, serieDocto bpchar,
  natOperacao bpchar, indTipoDevol integer);
CREATE TABLE wms_compara_saldo_datasul (DtBase timestamp, ItCodigo bpchar, Descricao bpchar,
  SaldoWMS numeric, SaldoDatasul numeric);

\c ems2espe
\ir funcoes.sql
CREATE SCHEMA pub;
CREATE TABLE pub."ld-os-wms" ("nr-os-wms" integer, "nr-docto" bpchar, "nr-docto-wms" bpchar,
  "dt-trans" timestamp, "it-codigo" bpchar, "desc-item" bpchar, qtde numeric, "peso-bruto" numeric,
  "peso-liq" numeric, "tipo-trans" bpchar);
CREATE TABLE pub."ld-estoque-wms" ("it-codigo" bpchar, "dt-estoque" timestamp, lote bpchar,
  "qtidade-atu" numeric);
CREATE TABLE pub."ld-retorno-embarque-wms" ("nr-os-wms" integer, "nr-pedido" bpchar, "nr-embarque" integer,
  "cdd-embarq" integer, "it-codigo" bpchar, lote bpchar, qtde numeric, "peso-bruto" numeric,
  "peso-liq" numeric, "dt-retorno" timestamp);
CREATE TABLE pub."ld-estoque-rensabex" ("it-codigo" bpchar, fabricacao timestamp, "dt-estoque" timestamp,
  localizacao bpchar, "qtde-cx" numeric, "qtde-kg" numeric);
CREATE TABLE pub."ld-estoque-wms-ticket" (ticket integer, "it-codigo" bpchar, "qtde-kg" numeric,
  "qtde-cx" numeric, fabricacao timestamp, entrada timestamp, "cd-deposito" bpchar, "cd-localiz" bpchar);
