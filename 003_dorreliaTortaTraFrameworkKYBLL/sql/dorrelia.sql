-- Schema of database dorrelia. ky_data is partitioned by day: partition pYYYYMMDD holds the rows
-- dated before that day; Ky_Partition adds the partitions that are due, up to five days ahead.
CREATE DATABASE IF NOT EXISTS dorrelia DEFAULT CHARACTER SET utf8mb4;
USE dorrelia;

CREATE TABLE ky_data (
  kId INT NOT NULL AUTO_INCREMENT,
  kDate DATETIME NOT NULL,
  kSign VARCHAR(20) NOT NULL DEFAULT '',
  kVersion VARCHAR(10) NOT NULL DEFAULT '',
  kCurrency VARCHAR(10) NOT NULL DEFAULT '',
  kValue INT NOT NULL DEFAULT 0,
  kClassify VARCHAR(20) NOT NULL DEFAULT '',
  kMachineType VARCHAR(50) NOT NULL DEFAULT '',
  kMachineNumber VARCHAR(50) NOT NULL DEFAULT '',
  kOperationNumber VARCHAR(20) NOT NULL DEFAULT '',
  kNodeNumber VARCHAR(50) NOT NULL DEFAULT '',
  kBranchNumber VARCHAR(50) NOT NULL DEFAULT '',
  kWrongNumber VARCHAR(20) NOT NULL DEFAULT '',
  kImageType VARCHAR(10) NOT NULL DEFAULT '',
  kBusinessType VARCHAR(20) NOT NULL DEFAULT '',
  kImageSNo MEDIUMBLOB,
  PRIMARY KEY (kId, kDate),
  KEY kSign (kSign)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
PARTITION BY RANGE (TO_DAYS(kDate)) (PARTITION p20260101 VALUES LESS THAN (TO_DAYS('2026-01-01')));

CREATE TABLE ky_user (
  kId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  kUserNumber VARCHAR(20) NOT NULL,
  kPassWord VARCHAR(50) NOT NULL DEFAULT '',
  kPrivilege VARCHAR(20) NOT NULL DEFAULT '普通用户',
  kUserName VARCHAR(50) NOT NULL DEFAULT '',
  kStatus VARCHAR(10) NOT NULL DEFAULT '启用'
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE ky_branch (
  kId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  kBranchName VARCHAR(50) NOT NULL,
  kBranchNumber VARCHAR(50) NOT NULL,
  kStatus VARCHAR(10) NOT NULL DEFAULT '启用'
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE ky_node (
  kId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  kNodeNumber VARCHAR(50) NOT NULL,
  kNodeName VARCHAR(50) NOT NULL DEFAULT '',
  kNodeCode VARCHAR(50) NOT NULL DEFAULT '',
  kBranchName VARCHAR(50) NOT NULL DEFAULT '',
  kStatus VARCHAR(10) NOT NULL DEFAULT '启用'
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE ky_machine (
  kId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  kMachineType VARCHAR(50) NOT NULL DEFAULT '',
  kMachineNumber VARCHAR(50) NOT NULL,
  kIpAddress VARCHAR(50) NOT NULL DEFAULT '',
  kStatus VARCHAR(10) NOT NULL DEFAULT '启用',
  kNodeNumber VARCHAR(50) NOT NULL DEFAULT ''
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DELIMITER //
CREATE PROCEDURE Ky_Partition()
BEGIN
  DECLARE lastDay DATE;
  SELECT STR_TO_DATE(REPLACE(MAX(partition_name), 'p', ''), '%Y%m%d') INTO lastDay
    FROM INFORMATION_SCHEMA.PARTITIONS WHERE TABLE_SCHEMA = 'dorrelia' AND TABLE_NAME = 'ky_data';
  WHILE lastDay < DATE_ADD(CURDATE(), INTERVAL 5 DAY) DO
    SET lastDay = DATE_ADD(lastDay, INTERVAL 1 DAY);
    SET @sql = CONCAT('ALTER TABLE ky_data ADD PARTITION (PARTITION p', DATE_FORMAT(lastDay, '%Y%m%d'),
      ' VALUES LESS THAN (TO_DAYS(''', lastDay, ''')))');
    PREPARE stmt FROM @sql;
    EXECUTE stmt;
    DEALLOCATE PREPARE stmt;
  END WHILE;
END //
DELIMITER ;

CALL Ky_Partition();

-- The Sphinx search goes through SphinxSE (INSTALL SONAME 'ha_sphinx') to searchd's index ky_data.
CREATE TABLE ky_sphinx (
  id BIGINT UNSIGNED NOT NULL,
  weight INT NOT NULL,
  query VARCHAR(3072) NOT NULL,
  kDate INT,
  INDEX(query)
) ENGINE=SPHINX CONNECTION='sphinx://127.0.0.1:9312/ky_data';
