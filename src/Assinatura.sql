-- Banco de dados que Conexao_SQLite abre: a tabela Assinatura, com as colunas que Base_Dados usa.
create table Assinatura
(
    Codigo text,
    Data_Ultima_Abertura text,
    Data_Ultima_Checagem text,
    Descricao_Maquina text,
    Descricao_HD text,
    Descricao_Aleatoria text
);
