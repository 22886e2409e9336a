CREATE TABLE tb_report_temp (
    Userid nvarchar(50) NOT NULL,
    Msgid nvarchar(50) NOT NULL,
    sTime datetime NOT NULL,
    report nvarchar(255) NOT NULL
);
